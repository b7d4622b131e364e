// Namespaces that the code only names in using directives; they hold no types of their own.

namespace RALBETO.Client.ObviVan.BusinessLogic.Managers { }
namespace RALBETO.Client.ObviVan.BusinessLogic.Exceptions { }
namespace RALBETO.Client.ObviVan.BusinessLogic.Dao { }
namespace RALBETO.Client.ObviVan.BusinessLogic.Network.Service { }
namespace RALBETO.Client.ObviVan.DataAccess { }
namespace RALBETO.Client.ObviVan.Helpers { }
namespace RALBETO.Client.ObviVan.Presentation.VTEngine { }
namespace RALBETO.Client.ObviVan.Resources.Settings { }
namespace RALBETO.Contracts.Business { }
namespace RALBETO.Client.Data.Entities.Data { }
namespace RALBETO.Client.Data.Helper { }
namespace RALBETO.VC.Engine.Dynamic.Code.Extentions { }
