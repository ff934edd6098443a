using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using Autofac;
using Autofac.Core;

using NorteNor.PolicyEditorModel;
using NorteNor.OBVIZA.Framework.PolicyModel;
using System.Timers;
using DPHPPTTrace;
using NorteNor.OBVIZA.Management;
using NorteNor.OBVIZA.Management.Helpers;
using System.ComponentModel.Composition.Hosting;
using NorteNor.OBVIZA.Framework.ComponentModel;

namespace NorteNor.OBVIZA.Management
{
    /// <summary>
    /// Caliburn.Micro pairs this with NewPolicyItemView by name; Screen supplies activation and
    /// display-name handling, and no state is kept.
    /// </summary>
    public class NewPolicyItemViewModel : Screen
    {
        public NewPolicyItemViewModel()
        {
        }
    }
}
