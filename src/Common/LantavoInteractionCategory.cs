using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Selects probable dialogs.
    /// </summary>
    public enum LantavoInteractionCategory
    {
        /// <summary>
        /// No particular dialog.
        /// </summary>
        None
    }
}
