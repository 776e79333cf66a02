/*
 * Backs a dialog for entering a feature-flag query: bindable properties that raise change
 * notifications, OK and Cancel commands, and a converter that binds radio buttons to an enum. OK
 * copies the entered values into a TheModel and then calls CloseAction, which the view supplies.
 * Cancel only closes, so the model keeps the values it was created with.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using SkyscraperClientHost.Util;

namespace SkyscraperClientHost.ViewModel
{
    public enum DefaultValueType
    {
        Enabled,
        Disabled
    }
    /// <summary>
    /// Converts between an enum value and a radio button's checked state; the converter parameter
    /// names the enum member that the button stands for.
    /// </summary>
    public class EnumToBoolConverter : IValueConverter {
        /// <summary>
        /// Returns true when the parameter names the bound value, so a value of Disabled with the
        /// parameter "Enabled" gives false. A missing or non-string parameter, or an undefined
        /// value, gives UnsetValue, and a parameter that names no member makes Enum.Parse throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String parameterString = parameter as String;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            Object parameterValue = Enum.Parse(value.GetType(), parameterString);

            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String parameterString = parameter as String;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // An unchecked button leaves the value to the one that is checked.
            if (Equals(value, false))
                return Binding.DoNothing;

            // A checked button sets the member its parameter names, so checking the "Enabled"
            // button yields Enabled.
            return Enum.Parse(targetType, parameterString);
        }
    }
    public class TheViewModel : INotifyPropertyChanged
    {
        ICommand m_ok;
        ICommand m_cancel;
        string m_userId;
        string m_featureName;
        string m_namespaceName;
        DefaultValueType m_defaultValue;
        Model.TheModel m_model;

        public TheViewModel()
        {
            // Created here, so Model is never null, even after Cancel.
            m_model = new Model.TheModel();

            // Defaults go through the setters and raise change notifications; NamespaceName is
            // left null.
            string defaultFeatureName = "urn:adsk.skyscraper:fs.feature:group.all1";
            string defaultUserId = "";
            FeatureName = defaultFeatureName;
            UserId = defaultUserId;
            DefaultValue = DefaultValueType.Disabled;
        }
        private void SetPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Properties

        public string UserId
        {
            get
            {
                return m_userId;
            }
            set
            {
                m_userId = value;
                SetPropertyChanged("UserId");
            }
        }

        public string FeatureName
        {
            get
            {
                return m_featureName;
            }
            set
            {
                m_featureName = value;
                SetPropertyChanged("FeatureName");
            }
        }

        public string NamespaceName
        {
            get
            {
                return m_namespaceName;
            }
            set
            {
                m_namespaceName = value;
                SetPropertyChanged("NamespaceName");
            }
        }

        public DefaultValueType DefaultValue
        {
            get
            {
                return m_defaultValue;
            }
            set
            {
                m_defaultValue = value;
                SetPropertyChanged("DefaultValue");
            }
        }

        /// <summary>
        /// Each command is created on first access and reused after that.
        /// </summary>
        public ICommand OK { get { return m_ok ?? (m_ok = new CommandHandler(() => ClickOKAction())); } }

        public ICommand Cancel { get { return m_cancel ?? (m_cancel = new CommandHandler(() => ClickCancelAction())); } }
        #endregion

        #region Click Handlers

        /// <summary>
        /// Maps the view enum by value, Disabled to Disabled and anything else to Enabled, then
        /// copies the text fields. CloseAction must already be set, or the call throws.
        /// </summary>
        private void ClickOKAction()
        {
            // Stash the input values for the command to retrieve
            m_model.DefaultValue = DefaultValue == DefaultValueType.Disabled ? global::SkyscraperClientHost.Model.DefaultValueTypeModel.Disabled : global::SkyscraperClientHost.Model.DefaultValueTypeModel.Enabled;
            m_model.FeatureName = FeatureName;
            m_model.NamespaceName = NamespaceName;
            m_model.UserId = UserId;

            CloseAction();
        }

        private void ClickCancelAction()
        {
            CloseAction();
        }

        #endregion

        public Action CloseAction { get; set; }
        public Model.TheModel Model
        {
            get
            {
                return m_model;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Wraps an action as a command that can always run; its state never changes, so
    /// CanExecuteChanged subscriptions are ignored.
    /// </summary>
    public class CommandHandler : ICommand
    {
        Action m_action;
        public CommandHandler(Action action)
        {
            m_action = action;
        }
        public event EventHandler CanExecuteChanged { add { } remove {  } }

        public void Execute(object parameter)
        {
            m_action();
        }

        public bool CanExecute(object parameter) { return true; }
    }
}
