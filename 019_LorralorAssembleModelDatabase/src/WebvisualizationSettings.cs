/*
 * Holds four plain settings values in fields, with no change notification, no persistence mapping
 * and no validation. A new instance starts with QuickConnect false and the three integers at zero.
 */
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;
namespace Lorralor.Assemble.Model.Database
{
	public class WebvisualizationSettings
	{
		public WebvisualizationSettings()
		{
		}

		public bool QuickConnect
		{
			get
			{
				return this.quickConnect;
			}
			set
			{
				this.quickConnect = value;
			}
		}

		public int OnlineTimeout
		{
			get
			{
				return this.onlineTimeout;
			}
			set
			{
				this.onlineTimeout = value;
			}
		}

		public int ExpireWarnMonths
		{
			get
			{
				return this.expireWarnMonths;
			}
			set
			{
				this.expireWarnMonths = value;
			}
		}

		public int PollingInterval
		{
			get
			{
				return this.pollingInterval;
			}
			set
			{
				this.pollingInterval = value;
			}
		}

		private bool quickConnect;

		private int onlineTimeout;

		private int expireWarnMonths;

		private int pollingInterval;
	}
}
