/*
 * Lists the four attachment categories the model can distinguish.
 */
namespace LANRERO.Generator.Model.Classes
{
    public enum AttachmentType
    {
        Schema,
        Buskomponenten,
        Anschlussplan,
        Sonstige
    }
}
