/*
 * Sends each active control system a daily HTML email listing the messages it received. Start
 * creates a one-minute System.Timers timer and picks the first allowed send day. Each tick checks
 * the time window and the send day, moves _nextSendDay forward and runs sendReport. sendReport
 * decodes each system's schema, gathers the last 24 hours of messages ending at the start hour,
 * renders them as table rows and mails them to subscribed users. SendEmail sends on demand, and
 * both paths lock on the instance so sends never interleave.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Core.Email;
using Lorralor.Core.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using Lorralor.Assemble.ViewModel.Serializer;
using Timer = System.Timers.Timer;

namespace Lorralor.Assemble.Model.Scheduler
{
	/// <summary>
	/// Polls once a minute and sends the daily report in the first two minutes of the configured
	/// hour, at most once per day.
	/// </summary>
	public class EmailScheduler
	{
		#region Private Member

		string _defaultEmailSubject = string.Empty;

		private Timer _emailTimer;
		private Emailer _emailer;
		/// <summary>
		/// Day on or after which the next report may go out; set one day ahead after each send to
		/// block a second send in the same window.
		/// </summary>
		private DateTime _nextSendDay = DateTime.Today;
		private List<ResourceDictionary> _languages = new List<ResourceDictionary>();
		/// <summary>
		/// Default only; the constructor always overwrites it with the configured hour.
		/// </summary>
		private int _startHour = 19;
		private bool _trace;

		#endregion

		#region CTor

		public EmailScheduler(List<ResourceDictionary> languages, int startHour, string smtp, int port, bool emailSSL, bool emailDefaultCredential, string emailUser, 
							  string emailPassword, string emailFrom, string defaultEmailSubject)
		{
			_languages = languages;
			_defaultEmailSubject = defaultEmailSubject;
			_emailer = new Emailer(smtp, port, 10000, emailSSL, emailDefaultCredential, emailUser, emailPassword, string.Empty);
			_emailer.FromAddress = emailFrom;
			_startHour = startHour;
		}

		#endregion

		public bool Trace
		{
			get
			{
				return _trace;
			}
			set
			{
				_trace = value;
			}
		}

		public void Start()
		{
			_emailTimer = new Timer(60000);
			_emailTimer.Elapsed += _emailTimer_Elapsed;

			// A start after the configured hour has passed puts the first send on tomorrow. For
			// example, with _startHour 19, starting at 20:15 sets tomorrow and starting at 18:00
			// sets today.
			if (_startHour < DateTime.Now.Hour)
				_nextSendDay = DateTime.Today.AddDays(1);
			else
				_nextSendDay = DateTime.Today;


			Log.Info("Start die Email Generierung... _nextSendDay:" + _nextSendDay.ToShortDateString());

			if (Trace)
				LogMfc.Debug(string.Format("Recurrent email sending will work with start hour {0}", _startHour));

			_emailTimer.Start();
		}

		/// <summary>
		/// Does nothing if Start was never called or Stop already ran; Start must be called again
		/// to resume polling.
		/// </summary>
		public void Stop()
		{
			if (_emailTimer != null)
			{
				_emailTimer.Stop();
				_emailTimer = null;
			}
		}


		/// <summary>
		/// Runs on a thread-pool thread every minute. Any exception is logged here, so later ticks
		/// keep polling.
		/// </summary>
		void _emailTimer_Elapsed(Object source, ElapsedEventArgs e)
		{
			try
			{
				if (Trace)
					Log.Info("Prüfe ob Email Aktion sendeReport muss gestartet werden...");

				var now = DateTime.Now;

				// Accepting minute 0 or 1 lets at least one one-minute tick fall inside the window
				// even if it drifts.
				if (now.Hour == _startHour && (now.Minute == 0 || now.Minute == 1) && DateTime.Today >= _nextSendDay)
				{
					// The day is advanced before sending, so a second tick in minute 1 cannot send
					// again, even if sendReport throws.
					_nextSendDay = DateTime.Today.AddDays(1);

					Log.Info("CheckSendEmail:" + DateTime.Today.ToShortDateString());
					sendReport();
					Log.Info("SendEmail:" + DateTime.Today.ToShortDateString());
					Log.Info("Start die Email Generierung... _nextSendDay:" + _nextSendDay.ToShortDateString());
				}
			}
			catch (Exception errorMessage)
			{
				Log.Error("Timer event  failed", errorMessage);
			}

		}

		public void SendEmail(string receiver, string subject, Attachment attachment)
		{
			lock (this)
			{
				try
				{
					// Only the ends are trimmed, then the string is split on ';', so "a@x;b@y"
					// gives two recipients. A null receiver throws here and ends up in the log
					// below.
					string[] recipients = receiver.Trim().Split(';');
					_emailer.SendSync(recipients, subject, string.Empty, attachment);
					// The pause runs while the lock is held, which spaces out consecutive sends.
					Thread.Sleep(100);
				}
				catch (Exception exception)
				{
					Log.Error("SendEmail Error.", exception);
				}
			}
		}


		void sendReport()
		{
			lock (this)
			{
				// Together with an empty FunctionBlockID and ResultType 255, this address selects
				// only those subscription rows in the user query below.
				short fbAddress = -1;

				using (var entities = new Entities(DataConnection.SystemEFConnection))
				{
					var systems = entities.ControlSystem.Include("User").Where(l=>l.IsActive).ToList();

					foreach (var item in systems)
					{
						try
						{
							Schema schema = new Schema();

							if (item.ControlSystemData != null && item.ControlSystemData.Schema.Length > 0)
							{
								try
								{
									// Schemas newer than version 14 are stored as zipped arrays;
									// older ones go through the Silverlight deserializer, where
									// the flag passed is always false.
									if (item.SchemaVersion != null && item.SchemaVersion > 14)
									{
										schema.CreateFromArrayZipped(item.ControlSystemData.Schema);
									}
									else
									{
										schema = (Schema) SerializeSilverlight.Deserialize(item.SchemaVersion != null && item.SchemaVersion > 14, typeof (Schema), item.ControlSystemData.Schema);
									}
								}
								catch (Exception error)
								{
									Log.Error("ControlSystemData.ControlSystemID:" + item.ControlSystemID + " Decompress Schema Error:" + error.Message + "Stack:" + error.StackTrace);
									// A schema that fails to decode is set to null, so that system
									// gets no mail this day.
									schema = null;
								}

							}
							else
							{
								schema = null;
							}

							if (schema != null)
							{
								// The window runs from yesterday at the start hour to today at the
								// start hour, with both ends included. For example, with hour 19
								// on the 10th it covers the 9th 19:00 to the 10th 19:00.
								DateTime today = DateTime.Now.Date.AddDays(-1).AddHours(_startHour);
								DateTime tomorrow = DateTime.Now.Date.AddHours(_startHour);

								// The system's serialized time zone is used to show each stored
								// UTC receive time in that system's local time.
								var sourceTimeZone = TimeZoneInfo.FromSerializedString(item.TimeZone);
								// Newest messages come first in the report.
								var messages = entities.MessageDataHistory.Include("FunctionBlock").Where(l => l.ReceiveDateTime >= today && l.ReceiveDateTime <= tomorrow && l.FunctionBlock.ControlSystemID == item.ControlSystemID).OrderByDescending(l=>l.ReceiveDateTime).ToList();

								if (messages.Count > 0)
								{
									var stringBuilder = new StringBuilder();

									foreach (var itemData in messages)
									{
										// Each message becomes one five-cell table row. It uses
										// the first language dictionary, so an empty language list
										// throws and skips the system through the catch below. The
										// message text is split on '^' into its parts.
										stringBuilder.Append(string.Format(@"<tr style='height:50px;'>
                                                                            <td>{0}</td>
                                                                            <td>{1}</td>
                                                                            <td>{2}</td>
                                                                            <td>{3}</td>
                                                                            <td>{4}</td>
                                                                        </tr>",
														schema.GetOutputMessages(itemData.FunctionBlock.FunctionBlockID.ToString("D"), (ushort) itemData.FBAddress, itemData.ConId,
														(ushort) itemData.ConnectionId, (ResultTypes) itemData.ResultType.Value, (SystemMessageId) itemData.MessageID, itemData.MessageText.Split('^'),
														itemData.StackTrace, _languages[0], "UserInterface", schema.Name, TimeZoneInfo.ConvertTimeFromUtc(itemData.ReceiveDateTime, sourceTimeZone).ToString(),
														out string variable, out string fblockName)));
									}

									// Placeholder {0} receives the system name and {1} today's
									// date.
									string subject = string.Format(_defaultEmailSubject, item.Name, DateTime.Today.ToShortDateString());

									string body = stringBuilder.ToString();

									// Filtering runs in the database, then duplicates are removed
									// in memory, keeping one row per UserID.
									var users = entities.UserToMessageData.Include("User").Where(l => l.ControlSystemID == item.ControlSystemID && l.FunctionBlockID == Guid.Empty && l.FBAddress == fbAddress && l.ResultType == 255).ToList().Distinct(m => m.UserID).ToList();

									if (Trace)
										Log.Info(string.Format("Email Users found: {0}, ControlSystemID:{1}", users.Count, item.ControlSystemID.ToString("D")));

									foreach (var itemData in users)
									{
										if (itemData.SendEmail)
										{
											// Monitor locks are re-entrant, so taking this lock
											// again inside sendReport does not block.
											lock (this)
											{
												_emailer.SendSync(new[] { itemData.User.Email }, subject, body);
												Thread.Sleep(100);
											}
										}
									}
								}
							}
						}
						catch (Exception exception)
						{
							// A failure for one system is logged, and the loop carries on with the
							// next one.
							Log.Error("ControlSystemID:" + item.ControlSystemID.ToString("D"), exception);
						}
					}
				}
			}
		}


	}
}
