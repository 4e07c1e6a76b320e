using Console = System.Console;
using System.IO;
using System.Linq;
using RoR2;

namespace Rasputin.Tests
{
    // A run started as the host example starts it; lines are typed into it as a player types them.
    public abstract class Session
    {
        protected Session(string bodyName = "RasputinBody", DifficultyIndex difficulty = DifficultyIndex.Normal)
        {
            UnityEngine.Random.InitState(1);
            Host.StartRun(bodyName, difficulty);
        }

        protected static CharacterBody Player => LocalUserManager.GetFirstLocalUser().cachedBody;

        protected static CharacterBody[] Enemies() => CharacterBody.readOnlyInstancesList.Where(b => b.teamComponent.teamIndex == TeamIndex.Monster && b.healthComponent.alive).ToArray();

        /// <summary>Types each line into the host and returns what they print.</summary>
        protected static string Type(params string[] lines)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { foreach (string line in lines) Host.Execute(line); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }
}
