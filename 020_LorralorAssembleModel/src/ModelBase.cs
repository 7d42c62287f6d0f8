namespace Lorralor.Assemble.Model
{
    /// <summary>
    /// Triggert die Grundeigenschaften; wie Users-liste u.s.w.
    /// </summary>
    public abstract class ModelBase
    {
        /// <summary>
        /// Instanziiert ein neues <see cref="ModelBase"/>
        /// </summary>
        protected ModelBase()
        {
        }
    }
}
