// Stands in for UnityEngine.Purchasing.Security (Unity IAP, 2016: local receipt validation).
// AppleTangle.Data() gives no data: the real generated class hides the store's certificate, which is
// not decoded or recreated here. The validator holds no store key, so Validate always throws
// MissingStoreSecretException, the path Purchaser takes when no key is configured.
using System;

namespace UnityEngine.Purchasing.Security {

	public interface IPurchaseReceipt {
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class IAPSecurityException : Exception {
	}

	public class MissingStoreSecretException : Exception {
		public MissingStoreSecretException(string message) : base(message) { }
	}

	public static class AppleTangle {
		public static byte[] Data() {
			return new byte[0];
		}
	}

	public class CrossPlatformValidator {
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) {
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt) {
			throw new MissingStoreSecretException("No store key is configured for this receipt's store");
		}
	}
}
