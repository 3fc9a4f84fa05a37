/*
 * Package is 0, and ProjectDeployment is an alias of Project, so both equal 1.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum SsisDeploymentModel
    {
        Package = 0,
        Project = 1,
        ProjectDeployment = Project
    }
}
