/*
 * Purchase callback type that takes item data, and a request contract with execute and destroy.
 */
namespace BrataRen.Framework.Services.Store
{
    using BrataRen.CityMerge;

    public delegate void OnPurchaseProductHandler(StoreItemData product);

    public interface IStoreRequest
    {
        void Destroy();
        void Execute();
    }
}
