namespace NorteNor.Toolkit.Wpf.Converters
{
    internal class NullToBoolConverter : NullConditionConverter
    {
        public NullToBoolConverter() : base(Bool, NotBool, false) { }
    }

    internal class NullToBoolConverterInvert : NullConditionConverter
    {
        public NullToBoolConverterInvert() : base(Bool, NotBool, true) { }
    }

    internal class NullToVisibilityConverter : NullConditionConverter
    {
        public NullToVisibilityConverter() : base(Visible, Collapsed, false) { }
    }

    internal class NullToVisibilityConverterInvert : NullConditionConverter
    {
        public NullToVisibilityConverterInvert() : base(Visible, Collapsed, true) { }
    }

    internal class NullToHiddenVisibilityConverter : NullConditionConverter
    {
        public NullToHiddenVisibilityConverter() : base(Visible, Hidden, false) { }
    }

    internal class NullToHiddenVisibilityConverterInvert : NullConditionConverter
    {
        public NullToHiddenVisibilityConverterInvert() : base(Visible, Hidden, true) { }
    }
}
