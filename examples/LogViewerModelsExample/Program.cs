/*
 * Defines a one-property view model on ViewModelBase and sets the property twice, with a console
 * subscriber attached to PropertyChanged.
 */
using System;
using LogViewer.Models;

/// <summary>
/// A view model whose property changes reach a PropertyChanged subscriber.
/// </summary>
class ReadingViewModel : ViewModelBase
{
    private double temperature;

    public double Temperature
    {
        get { return temperature; }
        // Raises the notification on every assignment, even when the new value equals the old one.
        set { temperature = value; OnPropertyChanged("Temperature"); }
    }
}

static class Program
{
    static void Main()
    {
        ReadingViewModel model = new ReadingViewModel();
        // Reads the new value back from the sender, so each printed line shows the value just set.
        model.PropertyChanged += (sender, e) => Console.WriteLine(e.PropertyName + " changed to " + ((ReadingViewModel)sender).Temperature);
        // Each of the two assignments triggers one notification.
        model.Temperature = 4.5;
        model.Temperature = 5.0;
    }
}
