/*
 * Describes one in-app product and adds it to a Unity Purchasing ConfigurationBuilder;
 * subscription products also carry separate Apple and Google Play ids, which SetSubscription sets.
 */
using UnityEngine.Purchasing;

namespace PeldeLix.Module.IAPModule{
    public class IAPProduct 
    {
        private readonly string bundleId;
        private readonly ProductType type;
        private string appleSubscription = string.Empty;   
        private string androidSubscription = string.Empty;   


        public IAPProduct(string bundleId, ProductType type){
            this.bundleId = bundleId;
            this.type = type;
        }

        public void SetSubscription(string appleSubscription,string androidSubscription){
            this.appleSubscription = appleSubscription;
            this.androidSubscription = androidSubscription;
        }

        public ConfigurationBuilder AddToBuilder(ConfigurationBuilder builder){
            // Only subscriptions map the Apple and Google Play ids to their store names.
            // SetSubscription must run before this call, because the ids are read here.
            if (type == ProductType.Subscription){
                builder.AddProduct(bundleId,type,new IDs(){
                    {appleSubscription,AppleAppStore.Name},
                    {androidSubscription,GooglePlay.Name}
                }); 
            }else {
                builder.AddProduct(bundleId, type);
            }

            
            // Returns the same builder so that calls can be chained.
            return builder;
        }

    }
  }
