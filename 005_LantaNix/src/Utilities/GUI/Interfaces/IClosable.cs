/*
 * Lets code close a window and read or set its nullable dialog result.
 */
using System.Windows;

namespace LantaNix.Utilities.GUI.Interfaces
{
    public interface IClosable
    {
        void Close();

        bool? DialogResult { get; set; }
    } 
}
