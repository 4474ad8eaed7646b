/*
 * Declares form-positioning operations: three take a child Form, and one takes no arguments.
 */
using System.Windows.Forms;

namespace BRATEVEL.BTD.Common
{
    public interface IFormAlignment
    {
        void AlignMe(Form Child);
        void AlignMeInside(Form Child);
        void CentreMe(Form Child);
        void AlignMeCentreScreen();
    }
}
