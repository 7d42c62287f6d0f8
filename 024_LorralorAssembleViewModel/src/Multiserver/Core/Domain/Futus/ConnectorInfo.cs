/*
 * Holds the naming, axis, display and trace settings of one connector as an IConnectorInfo with
 * plain settable properties. The copy constructor clones another IConnectorInfo under a new Id and
 * derives CanChangePeriodAndMethod from the source's trace period. The Id-only constructor leaves
 * every other property at its default, so CanChangePeriodAndMethod stays false.
 */
using System;

namespace Multiserver.Core.Domain.Futus
{
    public class ConnectorInfo : IConnectorInfo
    {
        #region const

        public const int TraceOffsetDim = 5;

        #endregion

        #region ctor
        
        public ConnectorInfo(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Copies every interface property from connector except Id, which takes i. Reference-typed
        /// values such as strings end up shared between source and copy.
        /// </summary>
        public ConnectorInfo(IConnectorInfo connector, int i)
        {
            Id = i;
            FbGuid = connector.FbGuid;
            FBAddress = connector.FBAddress;
            ConId = connector.ConId;
            ExportName = connector.ExportName;
            DisplayName = connector.DisplayName;
            AxisId = connector.AxisId;
            AxisUnit = connector.AxisUnit;
            Color = connector.Color;
            OrderNumber = connector.OrderNumber;
            Boolean = connector.Boolean;
            TraceType = connector.TraceType;
            StackGroup = connector.StackGroup;
            LineShape = connector.LineShape;
            LineFill = connector.LineFill;
            TracePeriod = connector.TracePeriod;
            TraceMethod = connector.TraceMethod;
            TraceOffset = connector.TraceOffset;
            TraceDelta = connector.TraceDelta;
            Divisor = connector.Divisor;
            RangeMin = connector.RangeMin;
            RangeMax = connector.RangeMax;
            TraceCumulative = connector.TraceCumulative;
            // This is the only place the flag is set. It is true exactly when the source's
            // TracePeriod is None, so a source that already has a period yields false.
            CanChangePeriodAndMethod = (connector.TracePeriod == TracePeriod.None); 
        }

        #endregion

        #region Property

        public int Id { get; set; }

         public Guid FbGuid { get ; set; }

        public ushort FBAddress  { get ; set; }

        public byte ConId  { get ; set; }

        public string DisplayName  { get ; set; }

        public string AxisId { get ; set; }

        public string AxisUnit  { get ; set; }

        public string ExportName  { get ; set; }

        public string Color  { get ; set; }

        public int? OrderNumber { get ; set; }

        public bool Boolean  { get ; set; }

        public TraceType TraceType  { get ; set; }

        public string StackGroup  { get ; set; }

        public LineShape LineShape  { get ; set; }

        public LineFill LineFill  { get ; set; }

        public TracePeriod TracePeriod  { get ; set; }

        public TraceMethod TraceMethod  { get ; set; }

        public TraceOffset TraceOffset  { get ; set; }

        public bool TraceDelta { get; set; }

        /// <summary>
        /// Prefers ExportName; a null or empty ExportName falls back to DisplayName, which may
        /// itself be null.
        /// </summary>
        public string ColumnName
        {
            get
            {
                if (!string.IsNullOrEmpty(ExportName))
                {
                    return ExportName;
                }
                return DisplayName;
            }
        }

        public double? Divisor  { get ; set; }

        public double? RangeMin  { get ; set; }

        public double? RangeMax  { get ; set; }

        public bool TraceCumulative { get; set; }

        /// <summary>
        /// True for FromTo, Week, Month, Quarter and Year; any other TracePeriod value, None
        /// included, gives false.
        /// </summary>
        public bool IsMultiDayPeriod
        {
            get
            {
                return (TracePeriod == TracePeriod.FromTo
                       || TracePeriod == TracePeriod.Week
                       || TracePeriod == TracePeriod.Month
                       || TracePeriod == TracePeriod.Quarter
                       || TracePeriod == TracePeriod.Year);
            }
        }
        
        public bool CanChangePeriodAndMethod { get; set; }
    

        #endregion


    }
}
