// Stand-in for Caliburn.Micro 3: the XAML namespace under which views reach Message.Attach.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
