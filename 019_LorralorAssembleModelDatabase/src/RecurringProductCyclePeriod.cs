namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Auflistung der Bestellzykluszeiten
    /// </summary>
    public enum RecurringProductCyclePeriod
    {
         /// <summary>
        /// Wert, welcher für <see>Tage</see> steht.
        /// </summary>
        Days= 0,
       
        /// <summary>
        /// Wert, welcher für <see>Wochen</see> steht.
        /// </summary>
        Weeks= 10,
        
        /// <summary>
        /// Wert, welcher für <see>Monate</see> steht.
        /// </summary>
        Months=20,
       
       /// <summary>
        /// Wert, welcher für <see>Jahre</see> steht.
        /// </summary>
        Years=30
    }
}
