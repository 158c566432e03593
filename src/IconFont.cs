namespace telvelio
{
    /// <summary>
    /// Font Awesome code points, shown by AwesomeIcon.
    /// </summary>
    static class IconFont
    {
        public const string AngleRight = "\uF105";
        public const string Refresh = "\uF021";
    }
}
