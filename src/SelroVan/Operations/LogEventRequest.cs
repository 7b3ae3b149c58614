/*
 * Carries a named event with optional string parameters. Its local ExecuteImpl is empty, so
 * executing it returns the default response.
 */
using System.Collections.Generic;
using SelroVan.Operations;

namespace SelroVan.Operations
{
    public class LogEventRequest : AbstractOperation
    {
        [Data(code = 0)] 
        public string eventName;
        
        [Data(code = 1, isOptional = true)] 
        public Dictionary<string, string> parameters;

        public LogEventRequest()
            : base(OperationCodes.LogEvent)
        {
        }

        protected override void ExecuteImpl()
        {
        }
    }
}
