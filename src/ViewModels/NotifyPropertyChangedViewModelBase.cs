using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Okra.Core;

namespace MineTra.ViewModels
{
    /// <summary>
    /// Base class that marks the object dirty on any property change notification. Derived classes
    /// clear IsDirty after a save.
    /// </summary>
    public class NotifyPropertyChangedViewModelBase : NotifyPropertyChangedBase
    {
        /// <inheritdoc />
        [JsonIgnore]
        public virtual bool IsDirty { get; set; }

        /// <summary>
        /// Called when a property is changed.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // This is set after notifying, so listeners see the change before the flag flips.
            // Raising IsDirty itself does not notify, because it is an auto-property.
            IsDirty = true;
        }

        /// <summary>
        /// Called when a property is changed.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            IsDirty = true;
        }

        /// <summary>
        /// Called when a property is changed.
        /// </summary>
        /// <param name="propertyExpression">
        /// The property expression.
        /// </param>
        /// <typeparam name="T">The type of the property.</typeparam>
        protected override void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            base.OnPropertyChanged(propertyExpression);
            IsDirty = true;
        }
    }
}
