/*
 * Holds a script and a connection string containing @@n@@ placeholders, filled from DataItems
 * sorted by Index. Placeholder n means position n in that sorted list, not an Index value. Setting
 * ConnectionString or Type recomputes ServiceUri and QueryArgs, so both are correct whichever is
 * set last. They are parsed only for types 2 and 3.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication
{
    public class RemoteDataScript
    {
        private List<DataItem> _DataItems;

        public List<DataItem> DataItems
        {
            get { return _DataItems; }
            set { _DataItems = value; }
        }

        private string _Script;

        public string Script
        {
            get { return _Script; }
            set { _Script = value; }
        }

        private string _ConnectionString;

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set 
            { 
                _ConnectionString = value;
                SetServiceUriAndQueryArgs();
            }
        }

        private void SetServiceUriAndQueryArgs()
        {
            if (!string.IsNullOrEmpty(_ConnectionString) && (_Type == 3 || _Type == 2)) 
            {
                int query_Str_Start = _ConnectionString.IndexOf('?');
                if (query_Str_Start > 0)
                {
                    SetServiceUri(new Uri(_ConnectionString));
                    SetQueryArgs(HttpUtility.ParseQueryString(ServiceUri.Query));
                }
            }
            else
            {
                // Any other type, or an empty or null string, clears both.
                SetServiceUri(null);
                SetQueryArgs(null);
            }
        }


        private ushort _FBAddress;

        public ushort FBAddress
        {
            get { return _FBAddress; }
            set { _FBAddress = value; }
        }

        private byte _Type;

        public byte Type
        {
            get { return _Type; }
            set 
            {
                _Type = value;
                SetServiceUriAndQueryArgs();
            }
        }

        private Uri _ServiceUri;

        public Uri ServiceUri
        {
            get { return _ServiceUri; }
        }

        private void SetServiceUri(Uri v)
        {
            _ServiceUri = v;
        }

        private System.Collections.Specialized.NameValueCollection _QueryArgs;

        public System.Collections.Specialized.NameValueCollection QueryArgs
        {
            get { return _QueryArgs; }
        }

        private void SetQueryArgs(System.Collections.Specialized.NameValueCollection v)
        {
            _QueryArgs = v;
        }

        public RemoteDataScript()
        {
            DataItems = new List<DataItem>();
        }

        public void PrepareScript(SerializeMfc serializer)
        {
            if (!string.IsNullOrEmpty(Script))
            {
                List<DataItem> reOrdered = DataItems.OrderBy(v => v.Index).ToList();
                for (int di = 0; di < reOrdered.Count; di++)
                {
                    if (Script.Contains("@@" + di.ToString() + "@@"))
                    {
                        DoubleN currentValue = (DoubleN)serializer.DeSerialize(reOrdered[di].Value, typeof(DoubleN));
                        if (currentValue.HasValue)
                        {
                            Script = Script.Replace("@@" + di.ToString() + "@@", currentValue.Value.ToString());
                        }
                        else
                        {
                            Script = Script.Replace("@@" + di.ToString() + "@@", DBNull.Value.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same filling as PrepareScript but on a copy. ConnectionString is reassigned only when at
        /// least one placeholder was found, and that assignment goes through the setter, so
        /// ServiceUri and QueryArgs are recomputed from the filled string.
        /// </summary>
        public void PrepareConnectionString(SerializeMfc serializer)
        {
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                List<DataItem> reOrdered = DataItems.OrderBy(v => v.Index).ToList();
                string lstr = ConnectionString;
                bool cont = false;
                for (int di = 0; di < reOrdered.Count; di++)
                {
                    if (lstr.Contains("@@" + di.ToString() + "@@"))
                    {
                        cont = true;
                        DoubleN currentValue = (DoubleN)serializer.DeSerialize(reOrdered[di].Value, typeof(DoubleN));
                        if (currentValue.HasValue)
                        {
                            lstr = lstr.Replace("@@" + di.ToString() + "@@", currentValue.Value.ToString());
                        }
                        else
                        {
                            lstr = lstr.Replace("@@" + di.ToString() + "@@", DBNull.Value.ToString());
                        }
                    }
                }
                if(cont)ConnectionString = lstr;
            }
        }
    }
}
