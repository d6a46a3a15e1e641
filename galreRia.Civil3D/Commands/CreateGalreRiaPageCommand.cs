/*
 * Declares a command type that hands its execute and optional canExecute delegates unchanged to
 * BaseCommand.
 */
using System;

namespace galreRia.Civil3D.Commands
{
    public class CreateGalreRiaPageCommand : BaseCommand
    {
        public CreateGalreRiaPageCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
