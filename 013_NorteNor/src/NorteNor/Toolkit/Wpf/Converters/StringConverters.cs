namespace NorteNor.Toolkit.Wpf.Converters
{
    internal class StringToBoolConverter : StringConditionConverter
    {
        public StringToBoolConverter() : base(Bool, NotBool, false) { }
    }

    internal class StringToBoolConverterInvert : StringConditionConverter
    {
        public StringToBoolConverterInvert() : base(Bool, NotBool, true) { }
    }

    internal class StringToVisibilityConverter : StringConditionConverter
    {
        public StringToVisibilityConverter() : base(Visible, Collapsed, false) { }
    }

    internal class StringToVisibilityConverterInvert : StringConditionConverter
    {
        public StringToVisibilityConverterInvert() : base(Visible, Collapsed, true) { }
    }

    internal class StringToHiddenVisibilityConverter : StringConditionConverter
    {
        public StringToHiddenVisibilityConverter() : base(Visible, Hidden, false) { }
    }

    internal class StringToHiddenVisibilityConverterInvert : StringConditionConverter
    {
        public StringToHiddenVisibilityConverterInvert() : base(Visible, Hidden, true) { }
    }
}
