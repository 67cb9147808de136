// Stand-in for HutongGames.PlayMaker.FsmOwnerDefault and OwnerDefaultOption (PlayMaker): the owner, or
// the object given in GameObject.
namespace HutongGames.PlayMaker
{
    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    public class FsmOwnerDefault
    {
        public FsmOwnerDefault()
        {
            OwnerOption = OwnerDefaultOption.UseOwner;
            GameObject = new FsmGameObject();
        }

        public OwnerDefaultOption OwnerOption { get; set; }

        public FsmGameObject GameObject { get; set; }
    }
}
