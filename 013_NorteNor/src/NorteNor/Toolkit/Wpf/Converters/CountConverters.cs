namespace NorteNor.Toolkit.Wpf.Converters
{
    internal class CountToBoolConverter : CountConditionConverter
    {
        public CountToBoolConverter() : base(Bool, NotBool, false) { }
    }

    internal class CountToBoolConverterInvert : CountConditionConverter
    {
        public CountToBoolConverterInvert() : base(Bool, NotBool, true) { }
    }

    internal class CountToVisibilityConverter : CountConditionConverter
    {
        public CountToVisibilityConverter() : base(Visible, Collapsed, false) { }
    }

    internal class CountToVisibilityConverterInvert : CountConditionConverter
    {
        public CountToVisibilityConverterInvert() : base(Visible, Collapsed, true) { }
    }

    internal class CountToHiddenVisibilityConverter : CountConditionConverter
    {
        public CountToHiddenVisibilityConverter() : base(Visible, Hidden, false) { }
    }

    internal class CountToHiddenVisibilityConverterInvert : CountConditionConverter
    {
        public CountToHiddenVisibilityConverterInvert() : base(Visible, Hidden, true) { }
    }
}
