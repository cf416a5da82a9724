namespace Braveren.AppFramework
{
    public abstract partial class ValuePropertyBase
    {
        /// <summary>
        /// Whether the property holds its default value; one without a value of its own (a bag)
        /// never does.
        /// </summary>
        public virtual bool IsDefault
        {
            get { return false; }
        }

        /// <summary>
        /// Tells the owners that a property changed on behalf of another (sender).
        /// </summary>
        protected void OnChange(ValuePropertyBase sender, string propertyName)
        {
            RaiseChangeEvent(sender, propertyName);
        }
    }

    public partial class ValueProperty<T>
    {
        public override bool IsDefault
        {
            get { return Equal(Value, DefaultValue); }
        }
    }
}
