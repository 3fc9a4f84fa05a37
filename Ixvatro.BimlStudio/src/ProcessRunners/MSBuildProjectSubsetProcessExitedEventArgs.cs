/*
 * Carries the kind of process runner and the named Biml nodes it built to handlers of an MSBuild
 * project-subset exit event.
 */
using System;
using System.Collections.Generic;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.Languages.Biml;

namespace Ixvatro.BimlStudio.ProcessRunners
{
    public class MSBuildProjectSubsetProcessExitedEventArgs : EventArgs
    {
        public IEnumerable<AstNamedNode> BuiltNodes { get; set; }
        public ProcessRunnerType ProcessRunnerType { get; set; }

        public MSBuildProjectSubsetProcessExitedEventArgs(ProcessRunnerType processRunnerType, IEnumerable<AstNamedNode> builtNodes)
        {
            ProcessRunnerType = processRunnerType;
            // Stored as given, without copying or a null check.
            BuiltNodes = builtNodes;
        }
    }
}
