namespace MELMEVEX_AppCoreResources.Localization
{
    public static class UIStrings
    {
        /// <summary>The "nothing chosen" item of a list; the same text as the pipe network resources' one.</summary>
        public const string FilterListItemNone = "<None>";
    }
}
