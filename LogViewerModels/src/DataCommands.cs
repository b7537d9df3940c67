/*
 * Sets up one shared routed command, Symbol, once in the static constructor and exposes it through
 * a read-only static property.
 */
using System.Windows.Input;
using System.Security;

namespace LogViewer.Models
{
    public class DataCommands
    {
        static RoutedUICommand symbol;

        static DataCommands()
        {
            var gestures = new InputGestureCollection();
            // The "Ctrl+S" string is only the display text; the key and modifier do the binding.
            gestures.Add(new KeyGesture(Key.S, ModifierKeys.Control, "Ctrl+S"));
           
            symbol = new RoutedUICommand("Symbol", "Symbol", typeof(DataCommands), gestures);                       
        }

        public static RoutedUICommand Symbol
        {
            get
            {
                return symbol;
            }
        }   
    }
}
