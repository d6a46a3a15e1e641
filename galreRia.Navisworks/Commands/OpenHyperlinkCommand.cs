using System;

namespace galreRia.Navisworks.Commands
{
    public class OpenHyperlinkCommand : BaseCommand
    {
        /// <summary>
        /// Adds no behaviour. The execute and optional canExecute delegates go straight to
        /// BaseCommand.
        /// </summary>
        public OpenHyperlinkCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
