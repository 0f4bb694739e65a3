// Stand-in for the Unibill billing plug-in: the store-side interfaces that BillingInterfaces.cs names.
// Nothing calls their members here, so they declare none.
namespace Unibill.Impl
{
	public interface IBillingServiceCallback { }

	public interface IRawGooglePlayInterface { }

	public interface IRawAmazonAppStoreBillingInterface { }

	public interface IStoreKitPlugin { }

	public interface IRawSamsungAppsBillingService { }
}
