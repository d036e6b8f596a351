/*
 * Raises PropertyChanged for one property. A null name, the default, tells listeners that all
 * properties changed.
 */
using System.ComponentModel;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public abstract class ABaseBaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
