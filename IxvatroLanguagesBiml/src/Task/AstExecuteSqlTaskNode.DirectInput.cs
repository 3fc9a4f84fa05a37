namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstExecuteSqlTaskNode
    {
        /// <summary>
        /// The statement when it is written in place: the body of a DirectInput command. Setting
        /// it makes the command a DirectInput with this body.
        /// </summary>
        public string DirectInput
        {
            get
            {
                var directInput = SqlCommand as AstDirectResourceNode;
                return directInput == null ? null : directInput.Body;
            }

            set
            {
                SqlCommand = value == null ? null : new AstDirectResourceNode(this) { Body = value };
            }
        }
    }
}
