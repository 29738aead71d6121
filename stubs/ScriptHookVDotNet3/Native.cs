// A stand-in for the game and ScriptHookVDotNet: the natives that the script calls, each doing its work on the
// stand-in's world.
using GTA.Math;

namespace GTA.Native
{
    public enum Hash
    {
        HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY,
        CLEAR_ENTITY_LAST_DAMAGE_ENTITY,
        GET_PED_LAST_DAMAGE_BONE,
        GET_SCREEN_COORD_FROM_WORLD_COORD,
        HAS_STREAMED_TEXTURE_DICT_LOADED,
        REQUEST_STREAMED_TEXTURE_DICT,
        DRAW_SPRITE
    }

    public sealed class OutputArgument
    {
        internal object Value;

        public T GetResult<T>() => (T)Value;
    }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments) => Call<object>(hash, arguments);

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            object result = null;
            switch (hash)
            {
                case Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY:
                    result = ((Ped)arguments[0]).LastDamager == arguments[1];
                    break;
                case Hash.CLEAR_ENTITY_LAST_DAMAGE_ENTITY:
                    ((Ped)arguments[0]).LastDamager = null;
                    break;
                case Hash.GET_PED_LAST_DAMAGE_BONE:
                    var ped = (Ped)arguments[0];
                    ((OutputArgument)arguments[1]).Value = ped.LastDamageBone;
                    result = ped.LastDamageBone != 0;
                    break;
                case Hash.GET_SCREEN_COORD_FROM_WORLD_COORD:
                    var point = new Vector3((float)arguments[0], (float)arguments[1], (float)arguments[2]);
                    result = GameplayCamera.Project(point, out var x, out var y);
                    ((OutputArgument)arguments[3]).Value = x;
                    ((OutputArgument)arguments[4]).Value = y;
                    break;
                case Hash.HAS_STREAMED_TEXTURE_DICT_LOADED:
                    result = Host.LoadedTextureDicts.Contains((string)arguments[0]);
                    break;
                // Loading is instant here, unlike the game, which streams the dictionary in over
                // later frames.
                case Hash.REQUEST_STREAMED_TEXTURE_DICT:
                    Host.LoadedTextureDicts.Add((string)arguments[0]);
                    break;
                case Hash.DRAW_SPRITE:
                    Host.Show($"sprite {arguments[0]}/{arguments[1]} at ({arguments[2]:0.###}, {arguments[3]:0.###}) size {arguments[4]:0.###} x {arguments[5]:0.###} heading {arguments[6]} colour #{arguments[7]:X2}{arguments[8]:X2}{arguments[9]:X2} alpha {arguments[10]}");
                    break;
            }
            return (T)result;
        }
    }
}
