/*
 * A TextBox whose native window is the Windows common-controls IP address entry control.
 */
using System.Windows.Forms;
namespace MyIPControl {
public class myip : TextBox {
    override protected CreateParams CreateParams {
      get {
            CreateParams p = base.CreateParams;
            // The window class is swapped before the native window is created.
            p.ClassName = "SysIPAddress32";
            return p;
        }
    }
}
}
