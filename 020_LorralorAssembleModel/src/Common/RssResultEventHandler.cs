/*
 * Delegate for handlers that take a sender and return a list of objects.
 */
using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Common;

public delegate List<object> RssResultEventHandler(object sender);
