/*
 * Loads a function catalogue from XML, fills each function that names a function block file with
 * that block's description, image, options and connector settings, saves the user's selections as
 * a password-protected zip, and reopens such a zip by merging its selections into the catalogue.
 * RecursiveFunction walks the function tree and hands each opened block to RecursiveFunctionblock,
 * which turns its connectors into Setting objects. Saving runs RemoveUnusedFunctions, then
 * RemoveEmtyFunctions, which fills the static FunctionBlockFiles list that the copy step reads.
 * Static fields carry state between calls, so only one save or one selection listing runs at a
 * time.
 */
using Ionic.Zip;
using LANRERO.Generator.Model;
using LANRERO.Generator.Model.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Function = LANRERO.Generator.Model.Classes.Function;
using Setting = LANRERO.Generator.Model.Classes.Setting;
using Option = LANRERO.Generator.Model.Classes.Option;
using System.IO;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.Model.Ports.Logic;

namespace LANRERO.Generator.Model.BusinessLogic
{
    public class ConfigurationBL
    {
        /// <summary>
        /// Archive password used both when SaveConfig writes the zip and when OpenSavedConfiguraion
        /// extracts it, so the two must stay equal for saved files to open.
        /// </summary>
        private static string GeneratorKey = "MyKey123MyKey123";
        /// <summary>
        /// Relative paths of the block files to pack into the archive. RemoveEmtyFunctions
        /// recreates it and AnyFunctionSelected adds to it, and SaveConfig reads it afterwards.
        /// </summary>
        private static List<string> FunctionBlockFiles;
        /// <summary>
        /// Returns null when anything fails, such as a missing file, bad XML or a function tree
        /// that cannot be walked, because the catch swallows the exception.
        /// </summary>
        public static Configuration OpenConfiguration(string filename, AppConfig appConfig)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    BinaryImport impLogic = new BinaryImport();
                    XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                    Configuration configuration = (Configuration)serializer.Deserialize(fs);

                    // Each top-level function is replaced in place by its enriched version, or by
                    // null when its block file is missing or no subfunctions remain.
                    for (int i = 0; i < configuration.Functions.Length; i++)
                    {
                        configuration.Functions[i] = RecursiveFunction(configuration.Functions[i], impLogic, appConfig);
                    }

                    // Drops the nulls left by the loop so callers see only usable functions.
                    configuration.Functions = configuration.Functions.Where(c => c != null).ToArray();

                    return configuration;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the same function object after filling it, or null so the caller removes it.
        /// Children are handled after the function's own block, depth first.
        /// </summary>
        private static Function RecursiveFunction(Function function, BinaryImport impLogic, AppConfig appConfig)
        {
            // Functions without a block name skip the enrichment and are judged only by their
            // subfunctions.
            if (!string.IsNullOrEmpty(function.FunctionsBlock))
            {
                string FunctionBlockDir = Path.Combine(appConfig.FunctionblockDir, function.FunctionsBlock);
                // A block file that is not on disk removes the whole function, subfunctions
                // included.
                if (!File.Exists(FunctionBlockDir))
                {
                    return null;
                }

                SchemaRss fbRss = impLogic.OpenFunctionblock(FunctionBlockDir);
                // When the block cannot be opened the function is kept but marked in its name and
                // gets no options or settings.
                if (fbRss == null)
                {
                    function.Name = "No Access->" + function.Name;
                }
                else
                {
                    function.Image = fbRss.DescriptionImage;
                    function.Description = fbRss.Description;
                    // Options with a Group become children of one group Option named after the
                    // group; others are added as flat options. The group's description comes from
                    // the first option that creates it.
                    foreach (var option in fbRss.Options)
                    {
                        Lorralor.Assemble.ViewModel.Connect.Option PortOption = option;

                        Option o = new Option();
                        o.ID = PortOption.Id;
                        o.Name = PortOption.Name;
                        o.Description = PortOption.Description;
                        if (!string.IsNullOrEmpty(PortOption.Group))
                        {

                            // Looks up the group by name among the options already on the
                            // function, so later options of the same group join the existing
                            // entry.
                            if (function.Options.Where(f => f.Name == PortOption.Group).Count() == 0)
                            {
                                Option group = new Option();
                                group.Name = PortOption.Group;
                                group.Description = PortOption.Description;
                                group.OptionValues.Add(o);
                                function.Options.Add(group);
                            }
                            else
                            {
                                function.Options.Where(f => f.Name == PortOption.Group).First().OptionValues.Add(o);
                            }
                        }
                        else
                        {
                            function.Options.Add(o);
                        }
                    }
                    // Settings are built only after all options exist, because ports attach
                    // settings to options by their IDs.
                    RecursiveFunctionblock(function, fbRss.FunctionBlock, null);

                }
            }
            // A function with a subfunction array whose entries are all removed, or which was
            // empty to begin with, is itself removed by returning null.
            if (function.SubFunctions != null)
            {
                for (int i = 0; i < function.SubFunctions.Count(); i++)
                {
                    function.SubFunctions[i] = RecursiveFunction(function.SubFunctions[i], impLogic, appConfig);
                }

                function.SubFunctions = function.SubFunctions.Where(c => c != null).ToArray();

                if (function.SubFunctions.Length == 0)
                {
                    return null;
                }

            }
            return function;
        }
        /// <summary>
        /// Walks one block's ports; tempOptions carries the options chosen by the port of an
        /// enclosing block, so settings inside a nested block attach to those options rather than
        /// to the function.
        /// </summary>
        private static void RecursiveFunctionblock(Function function, FunctionBlockRss functionBlock, List<Option> tempOptions)
        {

            foreach (PortBase port in functionBlock.PortListRss.Values)
            {
                // A port that stands for a nested block is followed into that block before its own
                // connectors are handled.
                if (port.PortMfc.PortType == PortTypes.FunctionBlock)
                {
                    // Collects the options whose bit is set in either flag. Bit (ID - 1) stands
                    // for option ID: with ID 3 the mask is 1 << 2 = 4, so a flag of 5 selects IDs
                    // 1 and 3. Group options are tested through their child values.
                    if (port.OptionFlag > 0 || port.OptionFlagMandatory > 0)
                    {
                        tempOptions = new List<Option>();
                        foreach (Option o in function.Options)
                        {
                            if (o.OptionValues.Count > 0)
                            {
                                foreach (Option o1 in o.OptionValues)
                                {
                                    if ((port.OptionFlag & 1 << ((int)o1.ID - 1)) > 0 || (port.OptionFlagMandatory & 1 << ((int)o1.ID - 1)) > 0)
                                    {
                                        tempOptions.Add(o1);
                                    }
                                }
                            }
                            else
                            {
                                if ((port.OptionFlag & 1 << ((int)o.ID - 1)) > 0 || (port.OptionFlagMandatory & 1 << ((int)o.ID - 1)) > 0)
                                {
                                    tempOptions.Add(o);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A nested block port without flags passes no options, so its inner ports
                        // decide by their own flags.
                        tempOptions = null;
                    }
                    // Finds the nested block by the GUID the port refers to and recurses into it
                    // with the options gathered above.
                    FunctionBlockRss fbRss = functionBlock.FindFBGuid(((FunctionBlockPortMfc)port.PortMfc).SubFunctionBlock.Guid) as FunctionBlockRss;
                    RecursiveFunctionblock(function, fbRss, tempOptions);
                    // Cleared after the nested call, so later ports of this block fall back to
                    // their own flags.
                    tempOptions = null;
                }

                foreach (PortConnectorEntry connector in port.PortMfc.ConnectorList.Values)
                {
                    // Only connectors whose ConID appears, as a string, in the port's
                    // ZallavoConnectorsSettings become settings.
                    if (connector != null && port.ZallavoConnectorsSettings.Contains(connector.Connector.ConID + ""))
                    {
                        Setting setting = new Setting();
                        // The name joins the port name and the connector label with "->";
                        // RecursiveUpdateFunctions and GetParameterObject later match saved values
                        // by this name.
                        setting.Name = port.PortMfc.Name + "->" + port.GetConnectorLabel(connector.Connector.ConID);
                        setting.ID = Guid.NewGuid();
                        // Takes the InputTypes member named as the connector's ValueType (which has
                        // several names for one value). It throws if InputTypes has no such member.
                        setting.InputType = (InputTypes)Enum.Parse(typeof(InputTypes), Enum.GetNames(typeof(InputTypes)).First(n => Enum.TryParse(n, out PortConnectorValueTypes t) && t == connector.Connector.ValueType));
                        setting.FBGuid = ((FunctionBlockMfc)port.FunctionBlock).Guid;
                        setting.FBAddress = port.PortMfc.FBAddress;
                        setting.ConID = connector.Connector.ConID;
                        switch (setting.InputType)
                        {
                            // A stored raw value of 100 becomes 1, and any other stored value 0;
                            // with no value, Selected stays as the Setting sets it.
                            case InputTypes.Boolean:
                                // Check if value has a value;
                                if (connector.Connector.Value.HasValue)
                                {
                                    // Transfer value and convert it to boolean;
                                    setting.Selected = connector.Connector.Value.Value == 100 ? 1 : 0;
                                }
                                // Boolean settings always have the range 0 to 1.
                                setting.MinValue = 0;
                                setting.MaxValue = 1;
                                break;
                            case InputTypes.Number:
                                // Check if value has a value;
                                if (connector.Connector.Value.HasValue)
                                {
                                    // Transfer value;
                                    setting.Selected = connector.Connector.Value.Value;
                                }
                                // Transfer properties;
                                setting.MinValue = connector.Connector.Min;
                                setting.MaxValue = connector.Connector.Max;
                                setting.DecimalPlaces = connector.Connector.DecimalPlaces;
                                break;
                            case InputTypes.String:
                                // Check if value has a value;
                                if (connector.Connector.Value.HasValue)
                                {
                                    // Transfer value to string;
                                    setting.SelectedString = connector.Connector.Value.ToString();
                                }
                                break;
                            // Casts the port to TimeRangePortMfc, so a time-range connector on any
                            // other port type throws.
                            case InputTypes.TimeRange:
                                var time = (TimeRangePortMfc)port.PortMfc;
                                setting.Times = new TimeRangeRss();
                                // Takes the values of every input connector of the port, not only
                                // the current one.
                                setting.Times.SetValues(time.ConnectorList.Values.Where(c => c.Connector.IsInput).Select(c => c.Connector.Value).ToList());
                                // Time-range settings carry the plain port name without the
                                // connector label.
                                setting.Name = port.PortMfc.Name;
                                break;
                        }

                        // Connectors of a nested block port are turned into settings but attached
                        // nowhere.
                        if (port.PortMfc.PortType != PortTypes.FunctionBlock)
                        {
                            // Options handed down from an enclosing block take priority over this
                            // port's own flags.
                            if (tempOptions != null)
                            {
                                foreach (Option option in tempOptions)
                                {
                                    option.Settings.Add(setting);
                                }
                            }
                            else
                            {
                                // Same bit test as for nested ports: bit (ID - 1) of either flag
                                // selects the option with that ID.
                                if (port.OptionFlag > 0 || port.OptionFlagMandatory > 0)
                                {
                                    foreach (Option o in function.Options)
                                    {
                                        if (o.OptionValues.Count > 0)
                                        {
                                            foreach (Option o1 in o.OptionValues)
                                            {
                                                if ((port.OptionFlag & 1 << ((int)o1.ID - 1)) > 0 || (port.OptionFlagMandatory & 1 << ((int)o1.ID - 1)) > 0)
                                                {
                                                    o1.Settings.Add(setting);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            if ((port.OptionFlag & 1 << ((int)o.ID - 1)) > 0 || (port.OptionFlagMandatory & 1 << ((int)o.ID - 1)) > 0)
                                            {
                                                o.Settings.Add(setting);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A port without flags gives a setting of the function itself.
                                    function.Settings.Add(setting);
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a clone of the function with the given ID from anywhere in the tree, or null if
        /// none matches.
        /// </summary>
        public static Function GetFunctionByID(Configuration configuration, string id)
        {
            Function function = GetFunctionByID(configuration.Functions, id);
            if (function != null)
            {
                // The search adds names to Path from the match outward, separated by '|'; this
                // loop reverses them so the joined path, with "->" between names, reads from the
                // outermost function down.
                string t = function.Path.Substring(1);
                var Path = string.Empty;
                for (int i = t.Split('|').Length - 1; i >= 0; i--)
                {
                    Path += "->" + t.Split('|')[i];
                }
                function.Path = Path.Substring(3);
            }
            return function;
        }
        /// <summary>
        /// Depth first in array order, so the first match wins when IDs repeat.
        /// </summary>
        private static Function GetFunctionByID(Function[] functions, string id)
        {
            foreach (Function function in functions)
            {
                if (function.ID.Equals(id))
                {
                    Function f = (Function)function.Clone();
                    // The matched clone gets its own name appended; each parent on the way back
                    // out appends its name after it.
                    f.Path = f.Path + "|" + f.Name;
                    return f;
                }

                if (function.SubFunctions != null && function.SubFunctions.Length != 0)
                {
                    Function f = GetFunctionByID(function.SubFunctions, id);
                    if (f != null)
                    {
                        f.Path = f.Path + "|" + function.Name;
                        return f;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true once the archive has replaced fileName, false on any exception. Works on a
        /// clone of config, into which selectedFunctions are merged before unused branches are
        /// pruned.
        /// </summary>
        public static bool SaveConfig(Configuration config, List<Function> selectedFunctions, string fileName, AppConfig appConfig)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                var configReturn = (Configuration)config.Clone();
                configReturn = RemoveUnusedFunctions(configReturn, selectedFunctions);

                // The pruning step also fills FunctionBlockFiles, which the copy loop below reads.
                if (configReturn.Functions != null)
                {
                    configReturn = RemoveEmtyFunctions(configReturn);
                }

                var fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);

                // The staging folder lies under the system temp folder and is named after the
                // target file without extension.
                string tempDir = Path.Combine(System.IO.Path.GetTempPath(), fileNameWithoutExt);

                Directory.CreateDirectory(tempDir);

                using (var fw = new StreamWriter(Path.Combine(tempDir, "Data.xml")))
                {
                    serializer.Serialize(fw, configReturn);
                }

                // Each block file keeps its relative path inside the staging folder, with
                // subfolders created as needed, so opening the archive finds the same layout.
                var fbDir = appConfig.FunctionblockDir;
                foreach (string f in FunctionBlockFiles)
                {
                    var sourceFileTmp = Path.Combine(tempDir, f);
                    var dirName = Path.GetDirectoryName(sourceFileTmp);
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    File.Copy(Path.Combine(fbDir, f), sourceFileTmp);
                }
                // The zip is built in the temp folder first, and the target is deleted and
                // replaced only after the zip has been written.
                string tempFilename = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));

                using (ZipFile zip = new ZipFile())
                {
                    // The password applies to the entries added after it is set.
                    zip.Password = GeneratorKey;
                    zip.AddDirectory(tempDir);
                    zip.Save(tempFilename);
                }

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                File.Move(tempFilename, fileName);

                // Removes the staging folder only after the archive has been moved into place.
                Directory.Delete(tempDir, true);





                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Applies each selected function in turn to the catalogue tree and returns the same
        /// configuration object.
        /// </summary>
        private static Configuration RemoveUnusedFunctions(Configuration configReturn, List<Function> selectedFunctions)
        {
            foreach (Function f in selectedFunctions)
            {
                configReturn.Functions = RemoveUnused(configReturn.Functions, f);
            }

            return configReturn;
        }
        /// <summary>
        /// Places selectedFunction under the catalogue function whose ID equals the selection's ID
        /// up to its last "_". The search descends only into functions whose ID is a prefix of the
        /// selection's ID.
        /// </summary>
        private static Function[] RemoveUnused(Function[] functions, Function selectedFunction)
        {
            foreach (Function function in functions)
            {
                // Each function visited, up to and including the match, loses its settings; only
                // values inside the stored selections are saved.
                function.Settings = null;
                // A selection ID without "_" makes LastIndexOf return -1 and Substring throw,
                // which ends SaveConfig with false.
                string key = selectedFunction.ID.Substring(0, selectedFunction.ID.LastIndexOf("_"));
                if (key.Equals(function.ID))
                {
                    if (function.SelectedFunctions == null)
                    {
                        function.SelectedFunctions = new List<Function>();
                    }
                    // Renumbers the selection by its position: a function already holding two
                    // selections turns "A_B_7" into "A_B_3".
                    selectedFunction.ID = key + "_" + (function.SelectedFunctions.Count + 1).ToString();
                    function.SelectedFunctions.Add(selectedFunction);
                    function.SelectedCount++;
                    return functions;
                }
                else
                {
                    // Replaces the subfunction array with the result of the recursive call, which
                    // returns that same array.
                    if (selectedFunction.ID.StartsWith(function.ID) && function.SubFunctions != null && function.SubFunctions.Length != 0)
                    {
                        function.SubFunctions = RemoveUnused(function.SubFunctions, selectedFunction);
                    }
                }
            }
            return functions;
        }
        /// <summary>
        /// Keeps only top-level functions with a selection somewhere below them and rebuilds
        /// FunctionBlockFiles from the kept functions that name a block.
        /// </summary>
        private static Configuration RemoveEmtyFunctions(Configuration configReturn)
        {
            FunctionBlockFiles = new List<string>();
            int i = 0;
            while (i < configReturn.Functions.Length)
            {
                if (AnyFunctionSelected(configReturn.Functions[i]))
                {
                    if (!string.IsNullOrEmpty(configReturn.Functions[i].FunctionsBlock))
                    {
                        FunctionBlockFiles.Add(configReturn.Functions[i].FunctionsBlock);
                    }
                    // A kept function moves the index on; a removed one leaves it, because the
                    // next function shifts into the same index.
                    i++;
                    continue;
                }
                else
                {
                    List<Function> l = configReturn.Functions.ToList();
                    l.Remove(configReturn.Functions[i]);

                    configReturn.Functions = l.ToArray();
                    continue;

                }
            }
            return configReturn;
        }
        /// <summary>
        /// Returns true if the function or any descendant has SelectedCount above zero. While
        /// checking, it removes subfunctions without a selection and records block files of kept
        /// ones.
        /// </summary>
        private static bool AnyFunctionSelected(Function function)
        {
            bool result = false;
            // A selected function returns at once, so its subfunctions are neither pruned nor
            // recorded.
            if (function.SelectedCount > 0)
            {
                return true;
            }
            else
            {
                if (function.SubFunctions != null)
                {
                    int i = 0;
                    while (i < function.SubFunctions.Length)
                    {
                        // Same pattern as RemoveEmtyFunctions: the index advances only when the
                        // current subfunction is kept.
                        if (AnyFunctionSelected(function.SubFunctions[i]))
                        {
                            if (!string.IsNullOrEmpty(function.SubFunctions[i].FunctionsBlock))
                            {
                                FunctionBlockFiles.Add(function.SubFunctions[i].FunctionsBlock);
                            }

                            result = true;
                            i++;
                            continue;
                        }
                        else
                        {
                            List<Function> l = function.SubFunctions.ToList();
                            l.Remove(function.SubFunctions[i]);

                            function.SubFunctions = l.ToArray();
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Rebuilds a configuration from the current catalogue, takes selections and header fields
        /// from the saved archive, and renames block files named in renameFunctionblock.
        /// </summary>
        public static Configuration OpenSavedConfiguraion(string fileName, System.Collections.Generic.Dictionary<string, string> renameFunctionblock, AppConfig appConfig)
        {

            Configuration configurationReturn = new Configuration();

            var t = Path.GetFileNameWithoutExtension(fileName);
            // Extracts into a temp folder named after the archive without extension, the same name
            // SaveConfig uses for staging.
            string tempDir = Path.Combine(System.IO.Path.GetTempPath(), t);
            using (ZipFile zip = new ZipFile(fileName))
            {
                zip.Password = GeneratorKey;
                // The trailing separator keeps a sibling folder that merely starts with the same
                // text, such as "Plan2" next to "Plan", from passing the check below.
                string baseDir = Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (ZipEntry entry in zip)
                {
                    string target = Path.GetFullPath(Path.Combine(tempDir, entry.FileName));
                    // Every entry must resolve inside the extraction folder; one that does not
                    // stops the open with an IOException before it is extracted.
                    if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Archive entry lies outside the extraction folder: " + entry.FileName);
                    }
                    entry.ExtractWithPassword(tempDir, ExtractExistingFileAction.OverwriteSilently, GeneratorKey);
                }
            }

            // The catalogue comes from Data.xml in FunctionPool under the user's Personal folder;
            // its structure, not the saved one, forms the result.
            Configuration configuration = OpenConfiguration(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FunctionPool", "Data.xml"), appConfig);
            // The saved Data.xml is loaded through the same path, so its functions are refreshed
            // from the current block files too.
            Configuration newConfig = OpenConfiguration(Path.Combine(tempDir, "Data.xml"), appConfig);

            configuration.Functions = RecursiveUpdateFunctions(0, configuration.Functions, newConfig.Functions, renameFunctionblock);
            configuration.Name = newConfig.Name;
            configuration.Address = newConfig.Address;
            // Changed is the archive's last write time, not a value stored inside it.
            configuration.Changed = File.GetLastWriteTime(fileName);

            configuration.Costs = newConfig.Costs;
            configuration.DeliveryAddress = newConfig.DeliveryAddress;
            configuration.SelectedAdress = newConfig.SelectedAdress;
            configuration.SystemInfo = newConfig.SystemInfo;
            configuration.Attachments = newConfig.Attachments;
            // The restored selections sit in the catalogue functions; the configuration lists them.
            configuration.SelectedFunctions = new System.Collections.ObjectModel.ObservableCollection<Function>(GetSelectedFunctions(configuration));
            Directory.Delete(tempDir, true);
            return configuration;
        }
        /// <summary>
        /// Pairs catalogue and saved functions by name at each level, copies selections across and
        /// recurses into matching subfunctions. The catalogue array is changed in place and
        /// returned.
        /// </summary>
        private static Function[] RecursiveUpdateFunctions(int iteration, Function[] functions, Function[] selectedFunctions, Dictionary<string, string> renameFunctionblock)
        {
            for (int i = 0; i < selectedFunctions.Length; i++)
            {
                var selFunction = selectedFunctions[i];
                for (int j = 0; j < functions.Length; j++)
                {
                    var function = functions[j];
                    // Recurses only when the saved function has subfunctions; catalogue functions
                    // not in the saved file keep their state.
                    if (function.Name.Equals(selFunction.Name) && selFunction.SubFunctions != null)
                    {
                        functions[j].SubFunctions = RecursiveUpdateFunctions(iteration++, function.SubFunctions, selFunction.SubFunctions, renameFunctionblock);
                    }

                    if (function.Name.Equals(selFunction.Name) && selFunction.SelectedCount > 0)
                    {
                        function.SelectedFunctions = UpdateSelectedFunctions(selFunction.SelectedFunctions, function);
                        function.SelectedCount = selFunction.SelectedCount;
                        foreach (var f in function.SelectedFunctions)
                        {
                            // Block names found as keys in renameFunctionblock are replaced by
                            // their mapped names in each restored selection.
                            if (renameFunctionblock.ContainsKey(f.FunctionsBlock))
                            {
                                f.FunctionsBlock = renameFunctionblock[f.FunctionsBlock];
                            }
                        }
                    }
                }
            }
            return functions;
        }

        /// <summary>
        /// Builds each restored selection as a clone of the current catalogue function, so options
        /// and settings follow the catalogue while identity fields and chosen values come from the
        /// saved selection.
        /// </summary>
        private static List<Function> UpdateSelectedFunctions(List<Function> selectedFunctions, Function function)
        {
            List<Function> newSelectedFunctions = new List<Function>();
            foreach (Function selFunction in selectedFunctions)
            {
                Function newFunction = function.Clone() as Function;
                newFunction.ID = selFunction.ID;
                newFunction.Name = selFunction.Name;
                newFunction.Case = selFunction.Case;
                newFunction.Note = selFunction.Note;
                newFunction.Extras = selFunction.Extras;
                newFunction.Path = selFunction.Path;
                newFunction.SelectedCount = selFunction.SelectedCount;
                // Settings are matched by name; ones missing from the saved selection keep the
                // catalogue's values.
                for (int i = 0; i < newFunction.Settings.Count; i++)
                {
                    newFunction.Settings[i] = GetParameterObject(newFunction.Settings[i], selFunction.Settings);
                }
                for (int j = 0; j < newFunction.Options.Count; j++)
                {
                    if (!string.IsNullOrEmpty(newFunction.Options[j].Name))
                    {
                        if (selFunction.Options.Where(o => o.Name == newFunction.Options[j].Name).Count() > 0)
                        {
                            Option selOption = selFunction.Options.Where(o => o.Name == newFunction.Options[j].Name).First();
                            // For an option group, a saved SelectedValue is taken only when the
                            // catalogue group already has a selected value. The values' settings
                            // are then filled from the saved value of the same name.
                            if (newFunction.Options[j].IsOptionGroup)
                            {
                                if (newFunction.Options[j].OptionValues.Where(o => o.IsSelected).Count() > 0)
                                {
                                    newFunction.Options[j].SelectedValue = selOption.SelectedValue;
                                }

                                for (int z = 0; z < newFunction.Options[j].OptionValues.Count; z++)
                                {
                                    if (!string.IsNullOrEmpty(newFunction.Options[j].OptionValues[z].Name) &&
                                        selOption.OptionValues.Where(o => o.Name == newFunction.Options[j].OptionValues[z].Name).Count() > 0)
                                    {
                                        for (int k = 0; k < newFunction.Options[j].OptionValues[z].Settings.Count; k++)
                                        {
                                            newFunction.Options[j].OptionValues[z].Settings[k] = GetParameterObject(newFunction.Options[j].OptionValues[z].Settings[k],
                                                                                                                    selOption.OptionValues.Where(o => o.Name == newFunction.Options[j].OptionValues[z].Name).First().Settings);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A plain option takes its selected state from the save, and its
                                // settings are matched by name.
                                newFunction.Options[j].IsSelected = selOption.IsSelected;
                                for (int k = 0; k < newFunction.Options[j].Settings.Count; k++)
                                {
                                    newFunction.Options[j].Settings[k] = GetParameterObject(newFunction.Options[j].Settings[k], selOption.Settings);
                                }
                            }
                        }
                    }
                }
                newSelectedFunctions.Add(newFunction);
            }



            return newSelectedFunctions;
        }

        /// <summary>
        /// Copies Selected, SelectedString and Times from the first saved setting with the same
        /// name into the given setting and returns that same object. Range and type stay as the
        /// catalogue defines them; unnamed or unmatched settings stay unchanged.
        /// </summary>
        private static Setting GetParameterObject(Setting setting, List<Setting> selectedSettings)
        {
            if (!string.IsNullOrEmpty(setting.Name) && selectedSettings.Where(s => s.Name == setting.Name).Count() > 0)
            {
                setting.Selected = selectedSettings.Where(s => s.Name == setting.Name).First().Selected;
                setting.SelectedString = selectedSettings.Where(s => s.Name == setting.Name).First().SelectedString;
                setting.Times = selectedSettings.Where(s => s.Name == setting.Name).First().Times;
            }
            return setting;
        }

        #region Quotaion
        /// <summary>
        /// Result list shared by GetSelectedFunctions and RecursiveCheckFunction; each
        /// GetSelectedFunctions call replaces it.
        /// </summary>
        private static List<Function> selectedFunctions;
        /// <summary>
        /// Returns every stored selection in the tree, depth first, with a function's own
        /// selections listed before those of its subfunctions.
        /// </summary>
        public static List<Function> GetSelectedFunctions(Configuration config)
        {
            selectedFunctions = new List<Function>();
            RecursiveCheckFunction(config.Functions);
            return selectedFunctions;
        }

        /// <summary>
        /// Walks the array in order and adds to the static list instead of returning results, so it
        /// relies on GetSelectedFunctions having reset that list first.
        /// </summary>
        private static void RecursiveCheckFunction(Function[] functions)
        {
            for (int i = 0; i < functions.Length; i++)
            {
                if (functions[i].SelectedFunctions != null && functions[i].SelectedFunctions.Count > 0)
                {
                    selectedFunctions.AddRange(functions[i].SelectedFunctions);
                }
                if (functions[i].SubFunctions != null && functions[i].SubFunctions.Length != 0)
                {
                    RecursiveCheckFunction(functions[i].SubFunctions);
                }
            }
        }
        #endregion
    }
}
