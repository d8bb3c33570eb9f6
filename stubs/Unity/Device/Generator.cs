// Stand-in for the device helper's HTML generator namespace (Bedbug.Html.Generator): its callers use nothing from it.
namespace Bedbug.Html.Generator
{
}
