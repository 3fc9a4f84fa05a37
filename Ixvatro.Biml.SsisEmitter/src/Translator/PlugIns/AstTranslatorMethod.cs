/*
 * Delegate shape for a translator that turns an AstNode, under a parent item and a Context, into
 * an IAstNode.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.SsisEmitter.Translator.PlugIns;

internal delegate IAstNode AstTranslatorMethod(AstNode astNode, IFrameworkItem parentItem, Context context);
