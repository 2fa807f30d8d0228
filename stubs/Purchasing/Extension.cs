// Stands in for UnityEngine.Purchasing.Extension (Unity IAP, 2016): the interface of a purchasing
// module, which StandardPurchasingModule implements and ConfigurationBuilder.Instance takes.
namespace UnityEngine.Purchasing.Extension {

	public interface IPurchasingModule {
	}
}
