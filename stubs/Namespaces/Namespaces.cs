namespace stores { }
namespace com.obtalio { }
