using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Dial.PlugIns.Standard.Offline.ViewModel
{
    /// <summary>
    /// Base class for view models.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="property">
        /// Expression to determine the property name.
        /// </param>
        protected virtual void RaisePropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            // For example, () => Name raises the change for "Name".
            RaisePropertyChanged(GetMemberInfo(property).Name);
        }

        private MemberInfo GetMemberInfo(Expression expression)
        {
            // The lambda body must be a member access, optionally wrapped in a conversion.
            // Anything else makes these casts throw InvalidCastException.
            var lambdaExpression = (LambdaExpression)expression;
            MemberExpression memberExpression;
            // A Convert node wraps the member when the lambda type differs from the property type,
            // for example a value-type property read as object.
            if (lambdaExpression.Body is UnaryExpression unaryExpression)
                memberExpression = (MemberExpression)unaryExpression.Operand;
            else
                memberExpression = (MemberExpression)lambdaExpression.Body;

            return memberExpression.Member;
        }
    }
}
