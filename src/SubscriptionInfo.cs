/*
 * Shows the subscription state from NetManager.getSubscription every frame, coloring the
 * background and setting the buy button. buyMore sends the parent browser window to a purchase
 * page.
 */
using UnityEngine;

public class SubscriptionInfo : MonoBehaviour {
    public UILabel info;
    public UIButton button;
    public UILabel button_label;
    public UISprite buy_label;
    public UISprite background;

    void Update() {
        if (!TNManager.isConnected) {
            info.text = "Not connected!";
            background.color = new Color(0.5f, 0.25f, 0.0f);
            button.isEnabled = false;
        }
        else {
            // -2 is shown as a buy prompt and -1 as the full version with the button hidden; 0 or
            // more counts days left.
            int days = NetManager.getSubscription();

            if (days == -2) {
                info.text = "Unlock all features!";
                background.color = new Color(0.75f, 0.0f, 0.0f);
                button.isEnabled = true;

                button_label.gameObject.SetActive(false);
                buy_label.gameObject.SetActive(true);
            } else if (days == -1) {
                info.text = "Full online version!";
                background.color = new Color(0.0f, 0.5f, 0.0f);
                button.gameObject.SetActive(false);

            } else if (days == 0) {
                info.text = "Subscription: no days left!";
                background.color = new Color(0.75f, 0.0f, 0.0f);
                button.isEnabled = true;
            } else if (days == 1) {
                info.text = "Subscription active: one day left!";
                background.color = new Color(0.75f, 0.0f, 0.0f);
                button.isEnabled = true;
            } else if (days <= 6) {
                info.text = "Subscription active: " + days + " days left!";
                background.color = new Color(0.5f, 0.25f, 0.0f);
                button.isEnabled = true;
            } else {
                info.text = "Subscription active: " + days + " days left!";
                background.color = new Color(0.0f, 0.5f, 0.0f);
                button.isEnabled = true;
            }

            // More than 180 days disables buying whatever branch ran above; for example, 200 days
            // shows green text with the button off.
            if (days > 180)
                button.isEnabled = false;
        }
    }

    void buyMore() {
        // Returns early only when the client is both disconnected and offline.
        if (!TNManager.isConnected && NetManager.isOffline())
            return;

        Application.ExternalEval("window.parent.location.href= 'http://game-portal.example/buy/';");
    }
}
