// Stand-in for Odin Inspector's attributes: markers only, the inspector is not here.
using System;

namespace Sirenix.OdinInspector {
    public class ReadOnlyAttribute : Attribute { }

    public class ButtonAttribute : Attribute {
        public ButtonAttribute(string name = null) { }
    }
}
