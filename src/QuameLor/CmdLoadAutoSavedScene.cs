/*
 * Command that returns the application to its welcome view through BaseApp; its JSON parsing and
 * undo are empty, so it takes no parameters.
 */
using Dranonor;
using LitJson;

namespace QuameLor
{
    class CmdLoadAutoSavedScene : BaseCommand
    {
        public CmdLoadAutoSavedScene()
        {
        }

        public override void Execute()
        {
            BaseApp.Instance.ChangeToWelcome();
        }

        public override void UnExecute()
        {
            
        }

        public override void FromJson(JsonData jsonData)
        {
            
        }

    }
}
