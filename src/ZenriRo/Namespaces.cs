// Namespaces that a file names in a using and takes nothing from.
namespace ZenriRo.Bank { }
namespace exTools { }
