using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.OpcUa
{
    /// <summary>
    /// main class for items management
    /// </summary>
    public class OpcUaItemMgr 
    {
        protected IOpcXmlItem[] _opcXmlItems;
        public OPCItemList ItemList;

        //for better performance create a dictionary of all items 
        Dictionary<string, IOpcXmlItem> _opcItemDic;

        protected OPC_UA _opcUA;
        //complete item name 
        string _groupName;


        //monitored items 
        List<MonitoredItem> _monitoredItems;
        int _samplingInterval, _publishingInterval;

        //clientID for Items 
        uint _clientHandle;

        Subscription _subscription;

        public OpcUaItemMgr(OPC_UA opcUA, string groupName
            , IOpcXmlItem[] opcXmlItems
            , int publishingInterval
            , int samplingInterval
            )
        {
            _opcUA = opcUA;
            _groupName = groupName;
            _publishingInterval = publishingInterval;
            _samplingInterval = samplingInterval;

            _opcXmlItems = opcXmlItems;

            ItemList = new OPCItemList();

            for (int i = 0; i < opcXmlItems.Length; i++)
            {
                IOpcXmlItem opcItem = opcXmlItems[i];

                // The item ID is the path and the name joined directly, with no separator.
                AddItem2List(new OPCItem { ItemID = opcItem.ItemPath + opcItem.ItemName });
            }

            //now create the dictionary of the items 

            _opcItemDic = new Dictionary<string, IOpcXmlItem>(ItemList.Length);

            // This depends on ItemList[i] matching opcXmlItems[i]. AddItem2List skips duplicate
            // IDs, so two items with the same path and name leave ItemList shorter and the indexes
            // no longer line up. Dictionary.Add also throws on a duplicate key.
            for (int i = 0; i < opcXmlItems.Length; i++)
            {
                _opcItemDic.Add(ItemList[i].ItemID, opcXmlItems[i]);
            }
        }

        /// <summary>
        /// raised when data changed 
        /// </summary>
        public event Event_DataChange DataChanged;


        public int PublishingInterval
        {
            get { return _publishingInterval; }
        }

        /// <summary>
        /// IsMonitored 
        /// </summary>
        public bool IsMonitored
        {
            get
            {
                // Monitoring requires a session, a subscription and at least one monitored item on
                // it.
                return (_opcUA.Session != null && _subscription != null && _subscription.MonitoredItemCount != 0);
            }
        }

        /// <summary>
        /// add single item to the list 
        /// </summary>
        /// <param name="itemId"></param>
       public void Add_Item(string itemId)
        {
            AddItem2List(new OPCItem(itemId));
        }

        /// <summary>
        /// add range to the list 
        /// </summary>
        /// <param name="itemList"></param>
        public void Add_ItemRange(List<string> itemList)
        {

            var tempList = new OPCItemList();

            foreach (string item in itemList)
            {
                AddItem2List(new OPCItem(item));
            }
        }

        /// <summary>
        /// add plc item to list 
        /// </summary>
        /// <param name="item"></param>
        public void AddItem2List(OPCItem item)
        {
            //check if item is not already registered
            bool contain = true;
            // Despite its name, contain ends up true only when the ID is not yet in the list, and
            // only then is the item added.
            for (int i = 0; i < this.ItemList.Count; i++)
            {
                if (this.ItemList[i].ItemID == item.ItemID)
                {
                    contain = false;
                    break;
                }

            }

            if (contain)
            {
                // Every accepted item gets the next client handle, starting at 0. Rejected
                // duplicates use no handle.
                item.ClientHandle = _clientHandle++;
                item.Active = 1;
                item.SamplingInterval = _samplingInterval;
                this.ItemList.Add(item);
            }
        }


        /// <summary>
        /// elements 
        /// </summary>

        internal void ClearItems()
        {
            // Clearing without an active subscription still marks every item as a communication
            // error.
            if (IsSubscribed)
            {
                this.CancelSubscription();
            }
            else
            {
                CommunicationError();
            }

            this._opcItemDic.Clear();
            this.ItemList.Clear();

        }


        bool _subscribed = false;
        /// <summary>
        /// IsSubscribed
        /// </summary>
        public bool IsSubscribed
        {
            get { return _subscribed; }
            set { _subscribed = value; }
        }

        /// <summary>
        /// Subscribe to OPC UA Events
        /// 
        /// 1.Subscription creation
        /// 2.MonitoredItem creation
        /// 3.Applay Subscription Changes
        /// 
        /// </summary>
        /// <returns></returns>
        public Lorralor.Assemble.Model.Common.ResultInfo Subscribe()
        {

            int cntHandle;

            OPCItem item;
            string itemName;
            MonitoredItem mIemNew;
            bool isFirstSubscription;

            try
            {

                isFirstSubscription = false;

                //------------------------------------------------------------
                //1.step for  Subscription
                //------------------------------------------------------------
                if (_subscription == null || !_subscription.Created)
                {
                    isFirstSubscription = true;

                    // A new subscription is built only when none exists yet or the existing one
                    // was never created on the server. Otherwise the new monitored items are added
                    // to the existing one.
                    _subscription = new Subscription(_opcUA.Session.DefaultSubscription)
                    {
                        DisplayName = _groupName,
                        PublishingEnabled = true,
                        PublishingInterval = _publishingInterval,
                        KeepAliveCount = 10,
                        LifetimeCount = 100,
                        MaxNotificationsPerPublish = 20000,
                        Priority = 100,
                        TimestampsToReturn = TimestampsToReturn.Both

                    };
                }

                List<MonitoredItem> mIemList = new List<MonitoredItem>();

                //create monitored items
                if (_monitoredItems == null)
                {
                    _monitoredItems = new List<MonitoredItem>();
                }
                //---------------------------------------------------------------------------------------------------------
                //2.step create  monitored items
                //---------------------------------------------------------------------------------------------------------
                for (cntHandle = 0; cntHandle < this.ItemList.Count; cntHandle++)
                {
                    item = this.ItemList[cntHandle];
                    itemName = item.ItemID;

                    if (_opcUA.Trace)
                        LogMfc.Debug("someting happened = " + itemName);

                    // NodeId.Parse throws for an ID it cannot parse, and the catch below then
                    // marks every item as a communication error.
                    string[] spl = itemName.Split('.');

                    // The display name is the list index plus the last dot-separated part of the
                    // item ID. Example: index 3 and "ns=2;s=Line.Tank.Level" give "3:Level".
                    string displayName = cntHandle.ToString() + ":" + spl[spl.Length - 1];

                    //create monitored item
                    mIemNew = new MonitoredItem(item.ClientHandle)
                    {
                        StartNodeId = NodeId.Parse(itemName),
                        DisplayName = displayName,
                        SamplingInterval = item.SamplingInterval,
                        QueueSize = 1000, //optional
                        Handle = item.ItemID, //Handle - any user saved information - used to get this Handle in events
                    };

                    //Add a Notification Event Handler
                    mIemNew.Notification += new MonitoredItemNotificationEventHandler(Item_SubcriptionChanged);

                    //add monitored  items to g
                    mIemList.Add(mIemNew);
                    _monitoredItems.Add(mIemNew);
                }

                //,add monitored items to the subscription list 
                _subscription.AddItems(mIemList);

                //---------------------------------------------------------------------------------------------------------
                //3.step apply changes
                //---------------------------------------------------------------------------------------------------------
                if (isFirstSubscription)
                {
                    //add subscription to opc  session subscription list 
                    //This will cause UpdateitemStatus(bool active,DateTime time) Call 
                    _opcUA.Session.AddSubscription(_subscription);

                    //create the subscratin in the servcer
                    _subscription.Create();

                    LogMfc.Debug("Opc_UA Subscription " + this._groupName +
                        " is set VS-RT:" + this._samplingInterval.ToString() +
                        "++OP:"
                        //  show the actual RT in server and the set Publishing intervall
                        + this._subscription.CurrentPublishingInterval.ToString() +
                        " (" + this._publishingInterval.ToString() + ")");
                }
                else
                {
                    //apply new items to the subscription
                    _subscription.ApplyChanges();

                    if (_opcUA.Trace)
                        LogMfc.Debug("Opc_UA Subscription " + this._groupName +
                            " Items Apply Changes");
                }

                IsSubscribed = true;
                return Lorralor.Assemble.Model.Common.ResultInfo.OK;


            }
            catch (Exception e1)
            {
                IsSubscribed = false;
                CommunicationError();
                LogMfc.DebugExc("Cant Activate Subscription", e1);
                return new Lorralor.Assemble.Model.Common.ResultInfo(e1, "Cant Subscribe");
            }

        }

        /// <summary>
        /// main UA_OPC eventfunction 
        /// </summary>
        
        void Item_SubcriptionChanged(MonitoredItem item, MonitoredItemNotificationEventArgs e)
        {
             string itemPath = item.Handle as string;
            // The handler assumes every notification is a MonitoredItemNotification; any other
            // type fails the cast here.
            DataValue Value = (e.NotificationValue as MonitoredItemNotification).Value;
            //we have value , quality and timestamp - all we need = asign it to item

            OPCItem opcItem = new OPCItem
            {
                DataValue = Value.Value,
                ItemID = Convert.ToString(itemPath),
                Quality = Value.StatusCode.Code,
                QualityMessage = StatusCode.LookupSymbolicId(Value.StatusCode.Code),
                Timestamp = Value.SourceTimestamp.ToLocalTime()
            };

            //local value changed method call 
            this.ValueChanged(opcItem);
        }

        /// <summary>
        /// CancelSubscription
        /// </summary>
        public void CancelSubscription()
        {
            try
            {
                //delete item notify function
                for (int i = _monitoredItems.Count - 1; i >= 0; i--)
                {
                    _monitoredItems[i].Notification -= Item_SubcriptionChanged;
                }

                if (_subscription != null)
                {
                    //shut down subscription on the server
                    try
                    {
                        _subscription.RemoveItems(_monitoredItems);
                    }
                    catch (Exception e1)
                    {
                        LogMfc.Debug("CancelSubscription exception 201611281429A: " + e1.Message);
                    }

                    try
                    {
                        if (_opcUA.Session != null)
                        {
                            _opcUA.Session.RemoveSubscription(_subscription);
                        }
                        _subscription.Dispose(); //also deletes monitored items
                    }
                    catch (Exception e1)
                    {
                        //this exception sometimes occurs( sitation when appl closes)
                        //because session or connection no longer existing
                        LogMfc.Debug("CancelSubscription exception 201611281433B: " + e1.Message);
                    }
                    try
                    {
                        _subscription.Dispose();
                    }
                    catch (Exception e1)
                    {
                        //this exception sometimes occurs( sitation when appl closes)
                        //because session or connection no longer existing
                        LogMfc.Debug("CancelSubscription exception 201611281433C: " + e1.Message);
                    }
                    _subscription = null;
                }
                _monitoredItems.Clear();
                // After a cancel, every configured item is marked as a communication error until
                // new values arrive.
                CommunicationError();

            }
            catch (Exception e1)
            {
                LogMfc.Debug("CancelSubscription Exception201611281433D: " + e1.Message);
            }
            finally
            {
                _monitoredItems.Clear();
                _subscription = null;
            }

            this.IsSubscribed = false;
        }






        /// <summary>
        /// test changing from event to event
        /// </summary>
        /// <param name="Values"></param>
        public void ValueChanges(OPCItemList values)
        {
            // An empty list is ignored, as is a manager with no configured items.
            if (values.Length < 1 || _opcXmlItems == null)
            {
                return;
            }

            //check every value in the OPC Item List
            for (int i = 0; i < values.Length; i++)
            {
                OPCItem item = values[i];
                this.ValueChanged(item);
            }
        }

        /// <summary>
        /// called if val  changed 
        /// </summary>
        /// <param name="item"></param>
        /// <param name="val"></param>
        public void ValueChanged(OPCItem val)
        {

            // IDs that no configured item knows are still raised through DataChanged, with null in
            // place of the item.
            if (_opcItemDic.ContainsKey(val.ItemID))
            {//general method
                this.UpdateItemStatus(_opcItemDic[val.ItemID], val);

                //raise the event that my item has changed
                if (DataChanged != null)
                {
                    DataChanged(_opcItemDic[val.ItemID], val);
                }
            }
            else
            {
                if (DataChanged != null)
                {
                    DataChanged(null, val);
                }
            }
        }



        /// <summary>
        /// issued every time some connection error 
        /// </summary>
        protected void CommunicationError()
        {
            for (int i = 0; i < _opcXmlItems.Length; i++)
            {
                _opcXmlItems[i].CommunicationError();
            }
        }


        /// <summary>
        /// _OPC_UA read all items from PLC and SetValues into OpcItems.
        /// </summary>
        /// <returns></returns>
        internal Lorralor.Assemble.Model.Common.ResultInfo OPC_UA_ReadItems()
        {
            try
            {
                _opcUA.Read(ref this.ItemList);

                this.ValueChanges(this.ItemList);


                return Lorralor.Assemble.Model.Common.ResultInfo.OK;

            }
            catch (Exception e1)
            {
                CommunicationError();
                LogMfc.DebugExc("_OPC_UA_ReadItems", e1);
                return new Lorralor.Assemble.Model.Common.ResultInfo(e1);
            }
        }

        /// <summary>
        /// write all values indicated in items  into PLC
        /// </summary>
        /// <returns></returns>
        internal Lorralor.Assemble.Model.Common.ResultInfo OPC_UA_WriteItems()
        {
            try
            {
                List<Object> valuesToWrite = new List<object>(_opcXmlItems.Length);
                // This relies on ItemList and _opcXmlItems sharing the same order and length. A
                // shorter ItemList throws, and the catch then marks every item as a communication
                // error.
                for (int i = 0; i < _opcXmlItems.Length; i++)
                {
                    //read new Values from OPC_XML_Items   
                    this.ItemList[i].DataValue = _opcXmlItems[i].GetValue();
                }
                //write in Opc_UA
                _opcUA.Write(this.ItemList);

                // Written values are passed back through ValueChanges, so the configured items get
                // the same status handling as values that were read.
                this.ValueChanges(this.ItemList);

                return Lorralor.Assemble.Model.Common.ResultInfo.OK;

            }
            catch (Exception e1)
            {
                CommunicationError();

                LogMfc.DebugExc("WriteItems ", e1);
                return new Lorralor.Assemble.Model.Common.ResultInfo(e1);

            }
        }

        long TimeStampCorrection = 0;
        /// <summary>
        /// UpdateItemStatus
        /// </summary>
        /// <param name="xmlItem"></param>
        /// <param name="opcItem"></param>
        private void UpdateItemStatus(IOpcXmlItem xmlItem, OPCItem opcItem)
        {
            DateTime time;


            // A nonzero Error marks the item as a communication error, and the value is neither
            // timestamped nor set.
            if (opcItem.Error != 0)
            {
                string s = opcItem.Error.ToString();
                LogMfc.Debug("Opc_UA Item Status Error: 0x" + s + ' ' + opcItem.ItemID);
                xmlItem.CommunicationError();
                return;
            }

            // Quality 0 and 0x960000 are both treated as good and pass the value through; every
            // other quality code only reports a quality error and leaves the value unchanged.
            if (opcItem.Quality == 0 || opcItem.Quality == 0x960000)
            {  // Good Quality or 0x6: Parameter enthält guten Wert, Betriebszustand normal, und nicht mehr als 6% Fehler (typically 9830400 dec)

                time = DateTime.Now;
                DateTime t2 = opcItem.Timestamp;

                // The source timestamp is shifted back by the correction collected so far before
                // it is compared with local time.
                DateTime t3 = t2.AddTicks(-TimeStampCorrection);

                // A sample more than 2 s older than the stored timestamp counts as a time error,
                // and the stored timestamp is set 2 s behind local time. Example: stored 10:00:05,
                // corrected sample 10:00:02 gives a time error.
                if (xmlItem.TimeStamp > t3.AddSeconds(2))
                {
                    xmlItem.TimeError(t2);
                    xmlItem.TimeStamp = time.AddSeconds(-2);
                }
                else if (t3 > time)
                {
                    // The gap between the corrected source time and local time is in ticks, so
                    // 20000000 ticks is 2 s. A smaller lead is added to the shared correction, and
                    // a larger one is reported as a time error instead.
                    long wk = t3.Ticks - time.Ticks;
                    if (wk < 20000000)
                    {
                        // TimeStampCorrection is shared by every item of this manager and only
                        // grows here, so one item's clock lead shifts the timestamps of all items
                        // that follow. Example: a lead of 5000000 ticks adds 500 ms.
                        TimeStampCorrection += wk;
                        // Ticks divided by 10000 gives milliseconds for the log.
                        LogMfc.Debug("Opc_UA Timestamp inaccurate, Correction Factor : " + (TimeStampCorrection / 10000).ToString() + "ms");

                        xmlItem.TimeStamp = t2.AddTicks(-TimeStampCorrection);
                    }
                    else
                    {
                        xmlItem.TimeError(t2);
                        xmlItem.TimeStamp = time;
                        xmlItem.SetValue(opcItem.DataValue);
                    }
                }
                else
                {
                    xmlItem.TimeStamp = t3;
                }

                //local method - not xml method !
                xmlItem.SetValue(opcItem.DataValue);
            }
            else
            {
                // Codes that OpcUaQuality defines are reported by name, any other code as hex.
                if (Enum.IsDefined(typeof(OpcUaQuality), opcItem.Quality))
                {
                    xmlItem.QualityError(((OpcUaQuality)opcItem.Quality).ToString());
                }
                else
                {
                    xmlItem.QualityError(opcItem.Quality.ToString("X"));
                }
            }
        }




    }
}
