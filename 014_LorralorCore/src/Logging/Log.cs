/*
 * Wraps log4net behind two static facades: Log, which writes through one logger fetched by name,
 * and Log<T>, which writes through a logger named after T. Both run XmlConfigurator.Configure in
 * their static constructors, so log4net is configured from the application configuration on first
 * use of either class. Log needs Initialize before any logging call, while Log<T> needs no setup.
 */
using System;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net;
using log4net.Config;

namespace Lorralor.Core.Logging
{
    public static class Log
    {
        /// <summary>
        /// Stays null until Initialize runs, so calling a logging method before that throws a
        /// NullReferenceException.
        /// </summary>
        static ILog logger;

        static Log()
        {
            XmlConfigurator.Configure();
        }
        #region Public Methods

        public static void Initialize()
        {
            Initialize( string.Empty );
        }

        public static void Initialize( string loggerName )
        {
            // Only the first call sets the logger, and a later call with a different name is
            // ignored.
            if( logger == null )
                logger = LogManager.GetLogger( loggerName );
        }

        public static void Info( string message ) { logger.Info( message ); }

        public static void InfoFormat( string message, params object[] args ) { logger.InfoFormat( message, args ); }

        /// <summary>
        /// A lone string argument binds to the non-params Debug(string), and an Exception as the
        /// second argument binds to Debug(string, Exception), so only other argument lists reach
        /// DebugFormat.
        /// </summary>
        public static void Debug( string message, params object[] args ) { logger.DebugFormat( message, args ); }

        public static void Debug( string message, Exception ex ) { logger.Debug( message, ex ); }

        public static void Debug( string message ) { logger.Debug( message ); }

        public static void Warn( object message ) { logger.Warn( message ); }

        public static void Warn( object message, Exception ex ) { logger.Warn( message, ex ); }

        public static void WarnFormat( string message, params object[] args ) { logger.WarnFormat( message, args ); }

        public static void Error( object message, Exception ex ) { logger.Error( message, ex ); }

        public static void Error( object message ) { logger.Error( message ); }

        public static void ErrorFormat( string message, params object[] args ) { logger.ErrorFormat( message, args ); }

        public static void Fatal( object message, Exception ex ) { logger.Fatal( message, ex ); }

        public static void Fatal( object message ) { logger.Fatal( message ); }

        public static void FatalFormat( string message, params object[] args ) { logger.FatalFormat( message, args ); }

        #endregion Public Methods
    }

    public static class Log<T> where T : class
    {
        /// <summary>
        /// Each closed type, such as Log&lt;Foo&gt;, has its own static field and static
        /// constructor, so every T gets a separate logger created once.
        /// </summary>
        static ILog logger2;

        static Log()
        {
            // LogManager.GetLogger(Type) names the logger after T's full type name.
            logger2 = LogManager.GetLogger( typeof( T ) );
            XmlConfigurator.Configure();
        }
        #region Public Methods

        public static void InfoFormat( string message, params object[] args ) { logger2.InfoFormat( message, args ); }

        public static void Info( string message ) { logger2.Info( message ); }

        public static void Debug( string message, params object[] args ) { logger2.DebugFormat( message, args ); }

        public static void Debug( string message, Exception ex ) { logger2.Debug( message, ex ); }

        public static void Debug( string message ) { logger2.Debug( message ); }

        public static void Warn( object message ) { logger2.Warn( message ); }

        public static void Warn( object message, Exception ex ) { logger2.Warn( message, ex ); }

        public static void WarnFormat( string message, params object[] args ) { logger2.WarnFormat( message, args ); }

        public static void Error( object message, Exception ex ) { logger2.Error( message, ex ); }

        public static void Error( object message ) { logger2.Error( message ); }

        public static void ErrorFormat( string message, params object[] args ) { logger2.ErrorFormat( message, args ); }

        public static void Fatal( object message, Exception ex ) { logger2.Fatal( message, ex ); }

        public static void FatalFormat( string message, params object[] args ) { logger2.FatalFormat( message, args ); }

        #endregion Public Methods
    }
}
