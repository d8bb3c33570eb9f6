// Stand-in for the Soomla store plugin (Soomla.Store): its callers use nothing from it.
namespace Soomla.Store
{
}
