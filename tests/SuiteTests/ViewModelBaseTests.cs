/*
 * ViewModelBase raises PropertyChanged with the property name it is given. The test checks that a
 * change with no subscribers is harmless and that a later change reaches a subscriber.
 */
using System.Collections.Generic;
using LogViewer.Models;
using Xunit;

public class ViewModelBaseTests
{
    private class ReadingViewModel : ViewModelBase
    {
        private double reading;

        public double Reading
        {
            get { return reading; }
            set { reading = value; OnPropertyChanged("Reading"); }
        }
    }

    [Fact]
    public void APropertyChangeReachesSubscribersAndNeedsNone()
    {
        ReadingViewModel model = new ReadingViewModel();
        // Set before anyone subscribes, so raising the event with no handler is exercised.
        model.Reading = 1.5;

        List<string> changed = new List<string>();
        model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
        model.Reading = 2.5;
        Assert.Equal(new[] { "Reading" }, changed);
    }
}
