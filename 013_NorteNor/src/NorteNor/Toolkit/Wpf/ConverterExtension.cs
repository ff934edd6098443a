/*
 * Turns a ConverterType value into a new value-converter object when XAML evaluates this markup
 * extension. Type is set through the positional constructor or the property setter, and
 * ProvideValue reads it afterwards. Every listed case builds a fresh instance, so nothing is
 * cached or shared between uses. Any value that matches no case throws.
 */
using System;
using System.Windows.Markup;
using NorteNor.Toolkit.Wpf.Converters;

namespace NorteNor.Toolkit.Wpf
{
   /// <summary>
   /// A markup extension (XAML) that returns a converter by specified type name.
   /// </summary>
   public class ConverterExtension : MarkupExtension
   {
      /// <summary>
      /// Gets and sets converter type.
      /// </summary>
      public ConverterType Type { get; set; }

      /// <summary>
      /// Creates default extension instance.
      /// </summary>
      public ConverterExtension()
      {}

      /// <summary>
      /// Create new extension instance with a specified type.
      /// </summary>
      /// <param name="type">converter type</param>
      public ConverterExtension(ConverterType type)
      {
          // Stores the positional argument for ProvideValue to read. The parameterless constructor
          // leaves Type at default(ConverterType) until a property setter assigns it.
          Type = type;
      }

      /// <summary>
      /// The serviceProvider argument is not used, so the result depends only on Type at the moment
      /// of the call. Two markup uses with the same Type get two separate converter objects.
      /// </summary>
      public override object ProvideValue(IServiceProvider serviceProvider)
      {
         // Each enum member maps to the converter class of the matching name. Most members come in
         // pairs, a plain form and an Invert form, and each form returns its own class.
         switch (Type)
         {
             case ConverterType.BoolInvert:
                 return new BoolInvertConverter();

             case ConverterType.BoolToVisibility:
                 return new BoolToVisibilityConverter();

             case ConverterType.BoolToVisibilityInvert:
                 return new BoolToVisibilityConverterInvert();

             case ConverterType.BoolToHiddenVisibility:
                 return new BoolToHiddenVisibilityConverter();

             case ConverterType.BoolToHiddenVisibilityInvert:
                 return new BoolToHiddenVisibilityConverterInvert();

             case ConverterType.StringToBool:
                 return new StringToBoolConverter();

             case ConverterType.StringToBoolInvert:
                 return new StringToBoolConverterInvert();

             case ConverterType.StringToVisibility:
                 return new StringToVisibilityConverter();

             case ConverterType.StringToVisibilityInvert:
                 return new StringToVisibilityConverterInvert();

             case ConverterType.StringToHiddenVisibility:
                 return new StringToHiddenVisibilityConverter();

             case ConverterType.StringToHiddenVisibilityInvert:
                 return new StringToHiddenVisibilityConverterInvert();

             case ConverterType.CountToBool:
                 return new CountToBoolConverter();

             case ConverterType.CountToBoolInvert:
                 return new CountToBoolConverterInvert();

             case ConverterType.CountToVisibility:
                 return new CountToVisibilityConverter();

             case ConverterType.CountToVisibilityInvert:
                 return new CountToVisibilityConverterInvert();

             case ConverterType.CountToHiddenVisibility:
                 return new CountToHiddenVisibilityConverter();

             case ConverterType.CountToHiddenVisibilityInvert:
                 return new CountToHiddenVisibilityConverterInvert();

             case ConverterType.NullToBool:
                 return new NullToBoolConverter();

             case ConverterType.NullToBoolInvert:
                 return new NullToBoolConverterInvert();

             case ConverterType.NullToVisibility:
                 return new NullToVisibilityConverter();

             case ConverterType.NullToVisibilityInvert:
                 return new NullToVisibilityConverterInvert();

             case ConverterType.NullToHiddenVisibility:
                 return new NullToHiddenVisibilityConverter();

             case ConverterType.NullToHiddenVisibilityInvert:
                 return new NullToHiddenVisibilityConverterInvert();

             // Reached by any value that no case lists, for example an integer cast to
             // ConverterType. An undefined value is formatted as its number in the message.
             default:
                 throw new ArgumentException(string.Format("Unknown converter type '{0}'.", Type));
         }
      }
   }
}
