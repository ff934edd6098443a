using System;
using System.Linq;
using System.Windows;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// A view locator by name alone: the view of "N.XViewModel" is "N.XView" in the view model's
    /// own assembly; a view model without a view of its own uses the view of its nearest base class.
    /// </summary>
    public static class SimpleViewLocator
    {
        public static void Enable()
        {
            ViewLocator.LocateTypeForModelType = LocateTypeForModelType;
        }

        internal static Type LocateTypeForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            for (var type = modelType; type != null && type != typeof(object); type = type.BaseType)
            {
                var name = type.FullName;
                if (name == null || !name.EndsWith("ViewModel", StringComparison.Ordinal)) continue;

                var viewName = name.Substring(0, name.Length - "Model".Length);
                var viewType = new[] { type.Assembly }.Concat(AssemblySource.Instance).Select(a => a.GetType(viewName, false)).FirstOrDefault(t => t != null);
                if (viewType != null) return viewType;
            }

            return null;
        }
    }
}
