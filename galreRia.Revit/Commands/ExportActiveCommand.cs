using System;

namespace galreRia.Revit.Commands
{
    public class ExportActiveCommand : BaseCommand
    {
        /// <summary>
        /// Adds no behaviour. The execute and optional canExecute delegates go straight to
        /// BaseCommand.
        /// </summary>
        public ExportActiveCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
