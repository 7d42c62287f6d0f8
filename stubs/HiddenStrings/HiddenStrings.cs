// Stand-in for the obfuscator's hidden-string calls (shared/PLAN.md, "Hidden strings").
// The project hides its own strings behind these calls; nothing here decodes them. Each call
// answers a visible placeholder made from its argument, e.g. "[-158415232]".

internal static class HiddenString
{
    public static string Placeholder(int id) => "[" + id + "]";
}

public static class ck
{
    public static string yj(int id) => HiddenString.Placeholder(id);
}

public static class StringTable
{
    public static string Get(int id) => HiddenString.Placeholder(id);
}

public static class StringResources
{
    public static string GetString(int id) => HiddenString.Placeholder(id);

    public static string bx(int id) => HiddenString.Placeholder(id);
}

public static class StringDecoder
{
    public static string Resolve(int id) => HiddenString.Placeholder(id);

    public static string Decode(int id) => HiddenString.Placeholder(id);
}

public static class StringResourceLoader
{
    public static string GetString(int id) => HiddenString.Placeholder(id);
}

public static class EncodedStrings
{
    public static string Get(int id) => HiddenString.Placeholder(id);
}

public static class j
{
    public static string eq(int id) => HiddenString.Placeholder(id);
}

namespace _4CReeS.Win.UI
{
    public static class w
    {
        public static string ex(int id) => HiddenString.Placeholder(id);
    }
}

public static class StringCipher
{
    // The cipher text itself is the placeholder; nothing is decrypted.
    public static string Decrypt(string cipherText, string passPhrase) => "[" + cipherText + "]";
}

public static class CipherKey
{
    public const string Phrase = "[CipherKey.Phrase]";
}

public static class cb
{
    public static string xi() => "[cb.xi]";

    public static string xj() => "[cb.xj]";

    public static string gqw() => "[cb.gqw]";
}

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    // The interface ports' resource names by a hex id.
    public static class Resources
    {
        public static string String(string id) => "[" + id + "]";
    }
}
