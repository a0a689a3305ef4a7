/*
 * Declares the effect-property events that are published through CompositeWpfEvent. There are
 * three: a value-change event carrying a ChangeStateAction, the affected effect object and an
 * index; an expand-tab event with no payload; and an action event carrying a PropertyAction and an
 * optional parameter.
 */
using SelleVan.Common;
using System;

namespace SelleVan.EffectProperties.Interface
{
    public class PropertyValueChangeEvent : CompositeWpfEvent<PropertyValueChangeEventArgs>
    {
    }

    public class PropertyValueChangeEventArgs : EventArgs
    {
        public ChangeStateAction State { get; private set; }

        public object EffectItem { get; private set; }

        public int Index { get; private set; }

        public PropertyValueChangeEventArgs(ChangeStateAction action, object effectItem, int index)
        {
            State = action;
            EffectItem = effectItem;
            Index = index;
        }
    }

    public class PropertyExpandTabEvent : CompositeWpfEvent<EventArgs>
    {
    }

    public class PropertyActionEvent : CompositeWpfEvent<PropertyActionEventArgs>
    {
    }

    public class PropertyActionEventArgs : EventArgs
    {
        PropertyAction _propertyAction;

        public PropertyAction PropertyAction { get { return _propertyAction; } private set { _propertyAction = value; } }

        /// <summary>
        /// Unlike PropertyAction, this can still be set after construction; the one-argument
        /// constructor leaves it null.
        /// </summary>
        public object Parameter { get; set; }

        public PropertyActionEventArgs(PropertyAction action)
        {
            _propertyAction = action;
        }

        public PropertyActionEventArgs(PropertyAction action, object parameter)
        {
            _propertyAction = action;
            Parameter = parameter;
        }
    }
}
