/*
 * Gives each repository subclass an ISQLService instance, resolved through the Xamarin.Forms
 * DependencyService when the repository is constructed.
 */
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Repositories
{
    public abstract class ARepository
    {
        protected readonly ISQLService sqlService;

        public ARepository()
        {
            sqlService = DependencyService.Get<ISQLService>();
        }
    }
}
