// namespaces that the code only imports
namespace FenbeVel.FitMate.Forms.Interfaces
{
}

namespace FenbeVel.FitMate.Forms.Services.Repository
{
}
