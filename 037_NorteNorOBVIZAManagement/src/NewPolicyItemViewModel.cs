/*
 * A Caliburn.Micro Screen subclass that adds no members beyond an empty constructor, so it carries
 * only the base screen behaviour.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using Autofac;
using Autofac.Core;

using System.Timers;
using NorteNor.OBVIZA.Management;
using System.ComponentModel.Composition.Hosting;

namespace NorteNor.OBVIZA.Management
{
    public class NewPolicyItemViewModel : Screen
    {
        public NewPolicyItemViewModel()
        {
        }
    }
}
