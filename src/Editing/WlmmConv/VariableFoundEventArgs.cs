/*
 * Carries the name found between % signs in a formula to the handler that supplies its value.
 */
using System;

namespace SelleVan.Editing.WlmmConv
{
    internal class VariableFoundEventArgs : EventArgs
    {
        public string VariableName { get; set; }

        public VariableFoundEventArgs(string variableName)
        {
            this.VariableName = variableName;
        }
    }
}
