using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    ///<summary>
    /// Based on BoolDataTemplateSelector.  This is a helper class for declaratively
    /// applying a data template based on a Boolean property.
    ///</summary>
    public class BoolDataTemplateSelector : DataTemplateSelector
    {
        ///<summary>
        /// Constructor for BoolDataTemplateSelector
        ///</summary>
        public BoolDataTemplateSelector()
        {
            // With no value set, the true template is used.
            switchValue = true;
            templateContainer = null;
        }

        ///<summary>
        /// Changes the value of the bool switch
        ///</summary>
        public bool SwitchValue
        {
            set
            {
                switchValue = value;

                // The stored container is the last one asked for a template, and only that one is
                // refreshed.
                if (templateContainer != null)
                {
                    // Assumes the container is a ContentPresenter templated by a ContentControl;
                    // anything else throws on the cast result.
                    ContentControl target = (templateContainer as ContentPresenter).
                                                             TemplatedParent as ContentControl;
                    object ccp = target.Content;

                    // Clearing and restoring Content forces the selector to run again with the new
                    // switch value.
                    target.Content = null;
                    target.Content = ccp;
                }
            }

            get
            {
                return switchValue;
            }
        }

        ///<summary>
        /// Set the value for the "false" template
        ///</summary>
        public DataTemplate FalseTemplate
        {
            set
            {
                falseTemplate = value;
            }
        }

        ///<summary>
        /// Sets the value for the "true" template
        ///</summary>
        public DataTemplate TrueTemplate
        {
            set
            {
                trueTemplate = value;
            }
        }

        ///<summary>
        /// Executes the template selection logic based on the item and container
        /// passed in.
        ///</summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Kept so a later SwitchValue change can refresh this container.
            templateContainer = container;

            // A null item gets no template, whatever the switch says.
            if (item != null)
            {
                if (!switchValue)
                {
                    return falseTemplate;
                }
                else
                {
                    return trueTemplate;
                }
            }

            return null;
        }

        private bool switchValue;
        private DataTemplate falseTemplate;
        private DataTemplate trueTemplate;
        private DependencyObject templateContainer;
    }
}
