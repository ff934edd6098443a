namespace NorteNor.Toolkit.Wpf.Converters
{
    internal class BoolToVisibilityConverter : BoolConditionConverter
    {
        public BoolToVisibilityConverter() : base(Visible, Collapsed, false) { }
    }

    internal class BoolToVisibilityConverterInvert : BoolConditionConverter
    {
        public BoolToVisibilityConverterInvert() : base(Visible, Collapsed, true) { }
    }

    internal class BoolToHiddenVisibilityConverter : BoolConditionConverter
    {
        public BoolToHiddenVisibilityConverter() : base(Visible, Hidden, false) { }
    }

    internal class BoolToHiddenVisibilityConverterInvert : BoolConditionConverter
    {
        public BoolToHiddenVisibilityConverterInvert() : base(Visible, Hidden, true) { }
    }
}
