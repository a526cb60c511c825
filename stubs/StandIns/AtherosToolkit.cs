// Stand-in for Atheros.Toolkit, the maker's toolkit library, which no registry serves.
// Only the members that the module calls, plus what a host or a test needs to set the state of a stand-in.
namespace Atheros.Toolkit
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Input;

    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged for each name; with none, announces that all properties changed.</summary>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            var handler = this.PropertyChanged;
            if (handler == null)
            {
                return;
            }

            if (propertyNames.Length == 0)
            {
                handler(this, new PropertyChangedEventArgs(string.Empty));
            }

            foreach (var propertyName in propertyNames)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return this.CanExecute((T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            this.Execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = this.CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public static class ServiceLocator
    {
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        /// <summary>Registers the instance that GetInstance returns for T; null removes the registration.</summary>
        public static void Register<T>(T instance) where T : class
        {
            lock (_instances)
            {
                if (instance == null)
                {
                    _instances.Remove(typeof(T));
                }
                else
                {
                    _instances[typeof(T)] = instance;
                }
            }
        }

        public static T GetInstance<T>()
        {
            lock (_instances)
            {
                object instance;
                if (!_instances.TryGetValue(typeof(T), out instance))
                {
                    throw new InvalidOperationException("No instance of " + typeof(T).FullName + " is registered.");
                }

                return (T)instance;
            }
        }

        public static T GetInstance<T>(T fallback)
        {
            lock (_instances)
            {
                object instance;
                return _instances.TryGetValue(typeof(T), out instance) ? (T)instance : fallback;
            }
        }
    }

    public static class ResourceManager
    {
        /// <summary>Reads "Set/Name" from the embedded "Set" resources (any namespace) of the loaded assemblies.</summary>
        public static T GetLocalization<T>(string key)
        {
            var slash = key.IndexOf('/');
            var set = "." + key.Substring(0, slash) + ".resources";
            var name = key.Substring(slash + 1);

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }

                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    if (("." + resource).EndsWith(set, StringComparison.Ordinal))
                    {
                        var baseName = resource.Substring(0, resource.Length - ".resources".Length);
                        var value = new System.Resources.ResourceManager(baseName, assembly).GetObject(name);
                        if (value != null)
                        {
                            return (T)value;
                        }
                    }
                }
            }

            return default(T);
        }

        public static string GetLocalizationString(string key)
        {
            return GetLocalization<string>(key);
        }
    }
}

namespace Atheros.Toolkit.Navigability
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class ViewRegistrationAttribute : Attribute
    {
        public ViewRegistrationAttribute(string viewName)
            : this(viewName, null)
        {
        }

        public ViewRegistrationAttribute(string viewName, Type viewModelType)
        {
            this.ViewName = viewName;
            this.ViewModelType = viewModelType;
        }

        public string ViewName { get; private set; }

        public Type ViewModelType { get; private set; }
    }

    /// <summary>A view the host offers only when the static method Expression of ExpressionType returns true.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PredicateViewRegistrationAttribute : ViewRegistrationAttribute
    {
        public PredicateViewRegistrationAttribute(string viewName, Type viewModelType)
            : base(viewName, viewModelType)
        {
        }

        public Type ExpressionType { get; set; }

        public string Expression { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewSortHintAttribute : Attribute
    {
        public ViewSortHintAttribute(string hint)
        {
            this.Hint = hint;
        }

        public string Hint { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewTagsAttribute : Attribute
    {
        public ViewTagsAttribute(params string[] tags)
        {
            this.Tags = tags;
        }

        public string[] Tags { get; private set; }
    }

    public sealed class NavigationContext
    {
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }
}

namespace Atheros.Toolkit.Win32
{
    /// <summary>
    /// Stand-in for the Windows session API. This machine has one session, the console's, and it is active;
    /// a test may set either value.
    /// </summary>
    public static class TerminalServices
    {
        static TerminalServices()
        {
            IsCurrentProcessSessionActive = true;
            IsCurrentProcessConsoleSession = true;
        }

        public static bool? IsCurrentProcessSessionActive { get; set; }

        public static bool? IsCurrentProcessConsoleSession { get; set; }
    }
}
