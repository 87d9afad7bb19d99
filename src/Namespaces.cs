// Namespaces that files import but that hold none of the types they use.
namespace DataField { }
namespace ZaldaRen { }
namespace SomaSimulator { }
namespace WelvivoDebug { }
namespace MovementRecords { }
namespace UIHandlers.UiCoolDownElements { }
namespace UIHandlers.UiDataField { }
namespace UIHandlers.UiEnableSwitch { }
namespace UIHandlers.UiEventHandlers { }
namespace I2.Loc { }
