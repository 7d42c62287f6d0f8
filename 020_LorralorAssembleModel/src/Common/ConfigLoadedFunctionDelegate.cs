/*
 * Callback given a configuration stream, returning a bool to its caller.
 */
using System.IO;

namespace Lorralor.Assemble.Model.Common;

public delegate bool ConfigLoadedFunctionDelegate(Stream config);
