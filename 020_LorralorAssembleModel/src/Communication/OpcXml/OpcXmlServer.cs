namespace Lorralor.Assemble.Model.Communication.OpcXml
{
	using System;
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
	public enum qualityBits {
		
		bad,
		
		badConfigurationError,
		
		badNotConnected,
		
		badDeviceFailure,
		
		badSensorFailure,
		
		badLastKnownValue,
		
		badCommFailure,
		
		badOutOfService,
		
		badWaitingForInitialData,
		
		uncertain,
		
		uncertainLastUsableValue,
		
		uncertainSensorNotAccurate,
		
		uncertainEUExceeded,
		
		uncertainSubNormal,
		
		good,
		
		goodLocalOverride,
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
	public enum limitBits {
		
		none,
		
		low,
		
		high,
		
		constant,
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
	public enum serverState {
		
		running,
		
		failed,
		
		noConfig,
		
		suspended,
		
		test,
		
		commFault,
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
	public enum interfaceVersion {
		
		XML_DA_Version_1_0,
	}
}
