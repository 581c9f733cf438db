// Namespaces that files of this library import but take no type from. They are declared here,
// empty, so that those using directives resolve.
namespace DialPlaLib { }
namespace Dial.Accessibility { }
namespace Dial.DataServices.Interface { }
namespace Dial.PhotometrySuite.Charts.EventArgs { }
namespace Launch.DataStructure { }
namespace Launch.Core.DBAccesss { }
namespace Structure.Data { }
namespace Structure.Objects.Deserializer { }
namespace StructureRepositories.Extensions { }
