/*
 * Declares a command type whose execute and optional canExecute delegates go unchanged to
 * BaseCommand.
 */
using System;

namespace galreRia.Civil3D.Commands
{
    public class ExportAllCommand : BaseCommand
    {
        public ExportAllCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
