/*
 * Limits how the designer lets a control be resized. It reads the component's AutoSize property
 * through TypeDescriptor. When AutoSize is true, only the top and bottom edges can be dragged;
 * otherwise all four edges can.
 */
using System.Reflection;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Windows.Forms;

namespace CustomControls
{
    internal class ScrollbarControlDesigner : ControlDesigner
    {
        public override SelectionRules SelectionRules
        {
            get
            {
                SelectionRules selectionRules = base.SelectionRules;
                PropertyDescriptor propDescriptor =
                    TypeDescriptor.GetProperties(Component)["AutoSize"];

                // A component without an AutoSize property keeps the base rules unchanged.
                if (propDescriptor != null)
                {
                    bool autoSize = (bool)propDescriptor.GetValue(this.Component) ;

                    if (autoSize)
                    {
                        // Moveable and Visible are kept in both branches; only the horizontal
                        // sizing edges depend on AutoSize.
                        selectionRules = SelectionRules.Moveable | SelectionRules.Visible | SelectionRules.TopSizeable | SelectionRules.BottomSizeable;
                    }
                    else
                    {
                        selectionRules = SelectionRules.Moveable | SelectionRules.Visible | SelectionRules.TopSizeable | SelectionRules.BottomSizeable |
                                         SelectionRules.LeftSizeable | SelectionRules.RightSizeable;
                    }

                }

                return selectionRules;
            }
        }

    }
}
