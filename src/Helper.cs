/*
 * Declares a class that has no members and no behavior.
 */
using System.Windows.Forms;
using System.Web;

namespace tubetilla
{
    class Helper
    {
    }
}
