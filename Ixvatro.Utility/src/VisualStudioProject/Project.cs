/*
 * Produces the text of an MSBuild C# class-library project file from a fixed template, filling in
 * one namespace value. The caller sets ParentNamespace before calling EmitProject.
 */
using System;

namespace Ixvatro.Utility.VisualStudioProject
{
    public class Project
    {
        /// <summary>
        /// Written into both the RootNamespace and AssemblyName elements of the emitted project. A
        /// null value leaves those two elements empty, because String.Replace with a null
        /// replacement removes the placeholder.
        /// </summary>
        public string ParentNamespace { get; set; }

        /// <summary>
        /// Template for the project file. It starts with a line break before the Project element
        /// and has no XML declaration. Its two {0} placeholders mark the root namespace and the
        /// assembly name; every other brace belongs to a GUID and must stay as written. The project
        /// builds a library with Debug and Release property groups, a fixed set of assembly
        /// references, and ScriptMain.cs plus the Properties files as items.
        /// </summary>
        string csproj = @"
<Project ToolsVersion=""4.0"" DefaultTargets=""Build"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup>
    <ProjectTypeGuids>{A860303F-1F3F-4691-B57E-529FC101A107};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}</ProjectTypeGuids>
    <Configuration Condition="" '$(Configuration)' == '' "">Debug</Configuration>
    <Platform Condition="" '$(Platform)' == '' "">AnyCPU</Platform>
    <OutputType>Library</OutputType>
    <NoStandardLibraries>false</NoStandardLibraries>
    <RootNamespace>{0}</RootNamespace>
    <AssemblyName>{0}</AssemblyName>
    <ProjectGuid>{ADD9A955-CC67-43C8-B869-8BB55C14C151}</ProjectGuid>
  </PropertyGroup>
  <PropertyGroup Condition="" '$(Configuration)' == 'Debug' "">
    <DebugSymbols>true</DebugSymbols>
    <Optimize>false</Optimize>
    <OutputPath>.\bin\Debug\</OutputPath>
    <EnableUnmanagedDebugging>false</EnableUnmanagedDebugging>
    <DefineConstants>DEBUG;TRACE</DefineConstants>
    <WarningLevel>4</WarningLevel>
  </PropertyGroup>
  <PropertyGroup Condition="" '$(Configuration)' == 'Release' "">
    <DebugSymbols>false</DebugSymbols>
    <Optimize>true</Optimize>
    <OutputPath>.\bin\Release\</OutputPath>
    <EnableUnmanagedDebugging>false</EnableUnmanagedDebugging>
    <DefineConstants>TRACE</DefineConstants>
    <WarningLevel>4</WarningLevel>
  </PropertyGroup>
  <PropertyGroup>
    <PreBuildEvent>
    </PreBuildEvent>
    <PostBuildEvent>
    </PostBuildEvent>
  </PropertyGroup>
  <ItemGroup>
    <Reference Include=""System"" />
    <Reference Include=""System.AddIn, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089, processorArchitecture=MSIL"" />
    <Reference Include=""System.Data"" />
    <Reference Include=""System.Windows.Forms"" />
    <Reference Include=""System.Xml"" />
    <Reference Include=""Microsoft.SqlServer.ManagedDTS, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91"" />
    <Reference Include=""Microsoft.SqlServer.ScriptTask, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91"" />
  </ItemGroup>
  <ItemGroup>
    <AppDesigner Include=""Properties\"" />
    <Compile Include=""Properties\AssemblyInfo.cs"">
      <SubType>Code</SubType>
    </Compile>
    <EmbeddedResource Include=""Properties\Resources.resx"">
      <Generator>ResXFileCodeGenerator</Generator>
      <LastGenOutput>Resources.Designer.cs</LastGenOutput>
    </EmbeddedResource>
    <Compile Include=""Properties\Resources.Designer.cs"">
      <AutoGen>True</AutoGen>
      <DependentUpon>Resources.resx</DependentUpon>
    </Compile>
    <None Include=""Properties\Settings.settings"">
      <Generator>SettingsSingleFileGenerator</Generator>
      <LastGenOutput>Settings.Designer.cs</LastGenOutput>
    </None>
    <Compile Include=""Properties\Settings.Designer.cs"">
      <AutoGen>True</AutoGen>
      <DependentUpon>Settings.settings</DependentUpon>
    </Compile>
    <Compile Include=""ScriptMain.cs"">
      <SubType>Code</SubType>
    </Compile>
  </ItemGroup>
  <Import Project=""$(MSBuildBinPath)\Microsoft.CSharp.targets"" />
  <ProjectExtensions>
    <VisualStudio>
      <FlavorProperties GUID=""{A860303F-1F3F-4691-B57E-529FC101A107}"">
        <ProjectProperties HostName=""VSTAHostName"" HostPackage=""{C1B21C64-9E6F-4923-A89D-9F958503C1CE}"" ApplicationType=""usd"" Language=""cs"" TemplatesPath="""" DebugInfoExeName=""#HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\9.0\InstallDir#\devenv.exe"" />
        <Host Name=""SSIS_ScriptTask"" />
        <ProjectClient>
          <HostIdentifier>SSIS_ScriptTask</HostIdentifier>
        </ProjectClient>
      </FlavorProperties>
    </VisualStudio>
  </ProjectExtensions>
</Project>";
        public string EmitProject()
        {
            // Replace is used rather than string.Format because string.Format would reject the
            // template's brace-wrapped GUIDs as bad format items. Every {0} is substituted. The
            // field itself is left unchanged, so each call starts from the same text.
            return csproj.Replace("{0}", ParentNamespace);
        }
    }
}
