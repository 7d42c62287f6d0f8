/*
 * DALI port kinds numbered 0 to 6, Broadcast being 0.
 */
namespace Lorralor.Assemble.Model.Ports.Wago
{
    public enum DaliPortType : byte
    {
        Broadcast, Actor, Group, Scene, Individual, ActorBasicV2Switch, ActorCompleteV2ReadMultiColorRGB
    }
}
