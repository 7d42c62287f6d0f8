namespace Lorralor.Assemble.Model.Communication.OpcXml
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
	public delegate void SubscriptionPolledRefreshCompletedEventHandler( object sender, SubscriptionPolledRefreshCompletedEventArgs e );

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
	public delegate void SubscribeCompletedEventHandler( object sender, SubscribeCompletedEventArgs e );

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
	public delegate void SubscriptionCancelCompletedEventHandler( object sender, SubscriptionCancelCompletedEventArgs e );
}
