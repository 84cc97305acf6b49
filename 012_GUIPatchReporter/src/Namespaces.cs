// Namespaces the mail queue and the HP WBEM report import; what they hold is in this folder.
namespace CFileName { }
namespace LogByRDForm { }
namespace mailLogger { }
