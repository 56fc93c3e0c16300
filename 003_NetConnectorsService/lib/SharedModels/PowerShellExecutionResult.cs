using System.Collections.Generic;

namespace SharedModels
{
    /// <summary>
    /// What the request runner answers: the result objects and the errors met
    /// </summary>
    public class PowerShellExecutionResult
    {
        public List<object> Objects { get; set; } = new List<object>();

        public List<string> ErrorMessages { get; set; } = new List<string>();
    }
}
