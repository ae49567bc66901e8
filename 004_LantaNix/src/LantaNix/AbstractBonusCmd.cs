/*
 * Decides whether a command is unlocked by checking its class's simple name, for example
 * "SwitchCommand", against AppAccount.BonusCmds; a null list means no command is activated.
 */
using System;
using System.Linq;
using LantaNix.App;

namespace LantaNix
{
    public abstract class AbstractBonusCmd : AbstractCommand
    {
        protected AbstractBonusCmd() { }

        internal bool IsActivated()
            => IsActivated(this.GetType().Name);

        public static bool IsCmdActivated(Type cmd)
            => IsActivated(cmd.Name);

        private static bool IsActivated(string cmdName) 
            => AppAccount.BonusCmds is not null && AppAccount.BonusCmds.Contains(cmdName);
    }
}
