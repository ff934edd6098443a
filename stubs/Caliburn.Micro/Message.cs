// Stand-in for Caliburn.Micro 3 actions (outside code, not served): Message.Attach wires an element's
// event to a method of its view model, plainly: "Method", "Method($eventArgs)" or
// "[Event Name] = [Action Method]", several separated by ';'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public static class Action
    {
        /// <summary>The object whose methods the element's messages call; inherited by the children.</summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(object), typeof(Action),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static object GetTarget(DependencyObject d) { return d.GetValue(TargetProperty); }

        public static void SetTarget(DependencyObject d, object target)
        {
            d.SetValue(TargetProperty, target);
            if (d is FrameworkElement element) element.DataContext = target;
        }

        /// <summary>Sets the target without touching the data context.</summary>
        public static void SetTargetWithoutContext(DependencyObject d, object target)
        {
            d.SetValue(TargetProperty, target);
        }
    }

    public class ActionExecutionContext
    {
        public ActionMessage Message { get; set; }
        public FrameworkElement Source { get; set; }
        public object EventArgs { get; set; }
        public object Target { get; set; }
        public DependencyObject View { get; set; }
        public MethodInfo Method { get; set; }
    }

    public class ActionMessage
    {
        public string MethodName { get; set; }

        /// <summary>The raw parameter texts, such as "$eventArgs" or "$source".</summary>
        public IList<string> Parameters { get; } = new List<string>();

        /// <summary>Replaceable invocation; the default calls the method with the bound parameters.</summary>
        public static Action<ActionExecutionContext> InvokeAction = context =>
        {
            var parameters = MessageBinder.DetermineParameters(context, context.Method.GetParameters());
            var result = context.Method.Invoke(context.Target, parameters);
            if (result is IResult single) result = new[] { single };
            if (result is IEnumerable<IResult> results)
            {
                Coroutine.BeginExecute(results.GetEnumerator(), new CoroutineExecutionContext { Source = context.Source, View = context.View, Target = context.Target });
            }
        };

        /// <summary>Finds the target and method, asks a Can… guard, then invokes.</summary>
        internal void Execute(FrameworkElement source, object eventArgs)
        {
            var target = Action.GetTarget(source) ?? source.DataContext;
            var method = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == MethodName && m.GetParameters().Length == Parameters.Count)
                         ?? target?.GetType().GetMethod(MethodName);
            if (method == null) return;

            var guardName = "Can" + MethodName;
            var guardProperty = target.GetType().GetProperty(guardName);
            var guardMethod = target.GetType().GetMethod(guardName, Type.EmptyTypes);
            if (guardProperty != null && guardProperty.GetValue(target) is bool canProperty && !canProperty) return;
            if (guardProperty == null && guardMethod != null && guardMethod.Invoke(target, null) is bool canMethod && !canMethod) return;

            InvokeAction(new ActionExecutionContext
            {
                Message = this,
                Source = source,
                EventArgs = eventArgs,
                Target = target,
                View = source,
                Method = method,
            });
        }
    }

    public static class MessageBinder
    {
        /// <summary>Gives each parameter its "$…" special value or its text, converted to the parameter type.</summary>
        public static object[] DetermineParameters(ActionExecutionContext context, ParameterInfo[] requiredParameters)
        {
            var texts = context.Message?.Parameters ?? new List<string>();
            var values = new object[requiredParameters.Length];
            for (var i = 0; i < requiredParameters.Length; i++)
            {
                var type = requiredParameters[i].ParameterType;
                object value = null;
                if (i < texts.Count)
                {
                    switch (texts[i].ToLowerInvariant())
                    {
                        case "$eventargs": value = context.EventArgs; break;
                        case "$source": value = context.Source; break;
                        case "$view": value = context.View; break;
                        case "$datacontext": value = context.Source?.DataContext; break;
                        case "$executioncontext": value = context; break;
                        default: value = texts[i]; break;
                    }
                }

                if (value != null && !type.IsInstanceOfType(value)) value = Convert.ChangeType(value, type);
                values[i] = value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            }
            return values;
        }
    }

    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d) { return (string)d.GetValue(AttachProperty); }

        public static void SetAttach(DependencyObject d, string value) { d.SetValue(AttachProperty, value); }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            var text = e.NewValue as string;
            if (element == null || string.IsNullOrWhiteSpace(text)) return;

            foreach (var part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string eventName = null;
                var action = part.Trim();
                if (action.StartsWith("[Event", StringComparison.OrdinalIgnoreCase))
                {
                    var halves = action.Split(new[] { '=' }, 2);
                    eventName = halves[0].Trim().Substring("[Event".Length).TrimEnd(']').Trim();
                    action = halves[1].Trim().TrimStart('[').TrimEnd(']').Trim();
                    if (action.StartsWith("Action", StringComparison.OrdinalIgnoreCase)) action = action.Substring("Action".Length).Trim();
                }

                var message = new ActionMessage();
                var open = action.IndexOf('(');
                message.MethodName = (open < 0 ? action : action.Substring(0, open)).Trim();
                if (open >= 0)
                {
                    foreach (var parameter in action.Substring(open + 1).TrimEnd(')').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.Parameters.Add(parameter.Trim());
                    }
                }

                var routedEvent = FindEvent(element, eventName);
                if (routedEvent != null) element.AddHandler(routedEvent, new RoutedEventHandler((s, args) => message.Execute(element, args)));
            }
        }

        /// <summary>Buttons and menu items default to Click, other elements to Loaded; a named event is looked up as a routed event.</summary>
        private static RoutedEvent FindEvent(FrameworkElement element, string eventName)
        {
            if (eventName == null)
            {
                if (element is ButtonBase) return ButtonBase.ClickEvent;
                if (element is MenuItem) return MenuItem.ClickEvent;
                return FrameworkElement.LoadedEvent;
            }

            return EventManager.GetRoutedEvents().FirstOrDefault(r => r.Name == eventName && r.OwnerType.IsInstanceOfType(element));
        }
    }
}
