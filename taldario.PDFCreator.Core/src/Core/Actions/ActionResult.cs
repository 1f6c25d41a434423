using System.Collections.Generic;

namespace taldario.PDFCreator.Core.Actions
{
    /// <summary>
    /// The error codes found by a check; no codes means success.
    /// </summary>
    public class ActionResult : List<int>
    {
    }
}
