using System;
using System.CodeDom.Compiler;
using System.Text;

namespace Ixvatro.Utility.TextTemplating
{
    /// <summary>
    /// Base class of every generated template class. TransformText writes the output into
    /// GenerationEnvironment and returns it. It derives from MarshalByRefObject so a template
    /// created in another AppDomain can be run through a proxy.
    /// </summary>
    public abstract class TextTransformation : MarshalByRefObject
    {
        private StringBuilder _generationEnvironment;
        private readonly CompilerErrorCollection _errors = new CompilerErrorCollection();
        private readonly TranslatedTextMappings _sourceToTransformedMappings = new TranslatedTextMappings();

        // Position in GenerationEnvironment reached by the last MapSourceToTransformed, so each
        // call only counts the text written since.
        private int _countedLength;
        private int _outputLine = 1;
        private int _outputColumn = 1;

        public ITextTemplatingEngineHost Host { get; set; }

        public StringBuilder GenerationEnvironment
        {
            get
            {
                return this._generationEnvironment ?? (this._generationEnvironment = new StringBuilder());
            }

            set
            {
                this._generationEnvironment = value;
            }
        }

        /// <summary>
        /// Errors the template reports while running. The host copies them into its results.
        /// </summary>
        public CompilerErrorCollection Errors
        {
            get
            {
                return this._errors;
            }
        }

        /// <summary>
        /// Any value the template wants to hand back to its caller besides the text. It is null
        /// until the template sets it; CompiledTemplate.Run then hands back an empty ExpandoObject.
        /// </summary>
        public dynamic CustomOutput { get; set; }

        /// <summary>
        /// Maps positions in the output to the template positions that produced them.
        /// </summary>
        public TranslatedTextMappings SourceToTransformedMappings
        {
            get
            {
                return this._sourceToTransformedMappings;
            }
        }

        public virtual void Initialize()
        {
        }

        public abstract string TransformText();

        public void Write(string textToAppend)
        {
            this.GenerationEnvironment.Append(textToAppend);
        }

        /// <summary>
        /// Records that the output written next comes from the template text at this position.
        /// </summary>
        public void MapSourceToTransformed(int sourceLine, int sourceColumn)
        {
            this.MapSourceToTransformed(sourceLine, sourceColumn, false);
        }

        /// <summary>
        /// With isExpression, all output up to the next mapping is attributed to this position,
        /// because an expression's value has no text of its own in the template.
        /// </summary>
        public void MapSourceToTransformed(int sourceLine, int sourceColumn, bool isExpression)
        {
            this.CountOutputPosition();
            this._sourceToTransformedMappings.Add(this._outputLine, this._outputColumn, sourceLine, sourceColumn, isExpression);
        }

        private void CountOutputPosition()
        {
            StringBuilder output = this.GenerationEnvironment;
            // Output that was cleared or replaced is counted again from its start.
            if (output.Length < this._countedLength)
            {
                this._countedLength = 0;
                this._outputLine = 1;
                this._outputColumn = 1;
            }

            string text = output.ToString(this._countedLength, output.Length - this._countedLength);
            for (int i = 0; i < text.Length; i++)
            {
                // "\r\n" counts as one line break, like a lone '\r' or '\n'.
                if (text[i] == '\n' || (text[i] == '\r' && (i + 1 >= text.Length || text[i + 1] != '\n')))
                {
                    this._outputLine++;
                    this._outputColumn = 1;
                }
                else if (text[i] != '\r')
                {
                    this._outputColumn++;
                }
            }

            this._countedLength = output.Length;
        }
    }
}
