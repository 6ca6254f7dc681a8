// Stand-in for the hidden-string decoder that the library's host supplies. It decodes nothing:
// jt hands each string back as it stands, so messages and labels show the hidden text as it is.
internal static class StringDecoder
{
    internal static string jt(string text)
    {
        return text;
    }
}
