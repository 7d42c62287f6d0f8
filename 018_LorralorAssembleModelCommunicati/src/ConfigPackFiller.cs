/*
 * Builds ConfigPacks that carry configuration to a control system. One overload serializes a whole
 * SchemaConfiguration into a single item. The other walks a function block, its ports, their
 * connectors and its child blocks recursively, and enqueues an item only where a pending New...
 * value differs from the current one, so the pack holds just the changes. All items of one tree go
 * into one pack and are serialized by one SerializeMfc instance.
 */
using System;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
namespace Lorralor.Assemble.Model.Communication
{
    public static class ConfigPackFiller
    {
        /// <summary>
        /// Produces a pack with exactly one item, holding the serialized configuration tagged with
        /// controlSystemId.
        /// </summary>
        public static ConfigPack FillConfigPack(string controlSystemId, SchemaConfiguration configuration)
        {
            SerializeMfc serializer = new SerializeMfc(true);

            ConfigPack configPack = new ConfigPack();
            configPack.ControlSystemGuid = controlSystemId;

            configPack.Enqueue(new ConfigItem(0, ConfigProperties.SchemaConfiguration, serializer.Serialize(configuration), controlSystemId));
            return configPack;
        }

        /// <summary>
        /// The pack is keyed to the top block's Guid; items from child blocks carry their own Guid,
        /// because the recursive call passes each child block.
        /// </summary>
        public static ConfigPack FillConfigPack(string controlSystemId, Functionblock functionblock)
        {
            SerializeMfc serializer = new SerializeMfc(true);

            ConfigPack configPack = new ConfigPack(functionblock.Guid, controlSystemId);

            FillConfigPack(configPack, serializer, functionblock);

            return configPack;
        }

        /// <summary>
        /// Nullable flags are sent only when the new value differs and is not null, so setting a
        /// pending value to null sends nothing; for example, Trace false and NewTrace true gives
        /// one Trace item with the block Guid and address 65535, while NewTrace null gives none.
        /// </summary>
        private static void FillConfigPack(ConfigPack configPack, SerializeMfc serializer, Functionblock functionblock)
        {


            if (functionblock.FreigabeExt != functionblock.NewFreigabeExt)
            {
                if (functionblock.NewFreigabeExt != null)
                {
                    // Block-level settings use address 65535, while port-level settings below use
                    // the port's FBAddress.
                    configPack.Enqueue(new ConfigItem(0, ConfigProperties.FreigabeExt, serializer.SerializeBool((bool)functionblock.NewFreigabeExt), functionblock.Guid, 65535));
                }
            }

            if (functionblock.Trace != functionblock.NewTrace)
            {
                if (functionblock.NewTrace != null)
                {
                    configPack.Enqueue(new ConfigItem(0, ConfigProperties.Trace, serializer.SerializeBool((bool)functionblock.NewTrace), functionblock.Guid, 65535));
                }
            }

            // Unlike the flags, the mode is sent whenever it differs, with no null check.
            if (functionblock.ModeKey != functionblock.NewModeKey)
            {
                configPack.Enqueue(new ConfigItem(0, ConfigProperties.Modus, serializer.SerializeByte(functionblock.NewModeKey), functionblock.Guid, 65535));
            }

            foreach (Port curPort in functionblock.Ports)
            {
                if (curPort.FreigabeExt != curPort.NewFreigabeExt)
                {
                    if (curPort.NewFreigabeExt != null)
                    {
                        configPack.Enqueue(new ConfigItem(0, ConfigProperties.FreigabeExt, serializer.SerializeBool((bool)curPort.NewFreigabeExt), functionblock.Guid, curPort.FBAddress));
                    }
                }

                if (curPort.ConfigType != curPort.NewConfigType)
                {
                    configPack.Enqueue(new ConfigItem(0, ConfigProperties.ExternConfig, serializer.SerializeByte(curPort.NewConfigType), functionblock.Guid, curPort.FBAddress));
                }

                if (curPort.ConfigMode != curPort.NewConfigMode)
                {
                    configPack.Enqueue(new ConfigItem(0, ConfigProperties.Mode, serializer.SerializeByte(curPort.NewConfigMode), functionblock.Guid, curPort.FBAddress));
                }


                if (curPort.Trace != curPort.NewTrace)
                {
                    if (curPort.NewTrace != null)
                    {
                        configPack.Enqueue(new ConfigItem(0, ConfigProperties.Trace, serializer.SerializeBool((bool)curPort.NewTrace), functionblock.Guid, curPort.FBAddress));
                    }
                }



                if (curPort.GetValueInterval != curPort.NewGetValueInterval)
                {
                    configPack.Enqueue(new ConfigItem(0, ConfigProperties.GetValueInterval, serializer.SerializeUint(curPort.NewGetValueInterval), functionblock.Guid, curPort.FBAddress));
                }




                foreach (Connector curConnector in curPort.Connectors)
                {
                    // String connectors are compared with the static String.Equals, which accepts
                    // null on either side, and their text is turned into a DoubleN by the string
                    // overload.
                    if (curConnector.ValueType == ValueTypes.String)
                    {
                        if (String.Equals(curConnector.NewValueString, curConnector.ValueString) == false)
                        {
                            FillConfigPack(configPack, serializer, functionblock.Guid, curPort.FBAddress, curConnector.ConId, curConnector.NewValueString);
                        }
                    }
                    else
                    {
                        // Numeric connectors are sent when the value changed, or unchanged when
                        // both ForceSend and ButtonClicked are set, so a button press can resend
                        // the same value.
                        if (curConnector.NewValue != curConnector.Value || (curConnector.ForceSend && curConnector.ButtonClicked))
                        {
                            FillConfigPack(configPack, serializer, functionblock.Guid, curPort.FBAddress, curConnector.ConId, curConnector.NewValue);
                        }
                    }
                }
            }

            // Child blocks are filled into the same pack with the same serializer, to any depth.
            foreach (Functionblock curFb in functionblock.Functionblocks)
            {
                FillConfigPack(configPack, serializer, curFb);
            }
        }

        /// <summary>
        /// Enqueues the value with 0 as the first two ConfigItem arguments, together with the block
        /// Guid, port address and ConId.
        /// </summary>
        private static void FillConfigPack(ConfigPack configPack, SerializeMfc serializer, string fbGuid, ushort portAddr, byte conId, DoubleN value)
        {
            ConfigItem configItem = new ConfigItem(0, 0, serializer.Serialize(value), fbGuid, portAddr, conId);
            configPack.Enqueue(configItem);
        }

        /// <summary>
        /// Wraps the string in a DoubleN so that string and numeric connector values go through the
        /// same Serialize(DoubleN) call.
        /// </summary>
        private static void FillConfigPack(ConfigPack configPack, SerializeMfc serializer, string fbGuid, ushort portAddr, byte conId, string value)
        {
            DoubleN valueExp = new DoubleN(value);
            ConfigItem configItem = new ConfigItem(0, 0, serializer.Serialize(valueExp), fbGuid, portAddr, conId);
            configPack.Enqueue(configItem);
        }



    }
}
