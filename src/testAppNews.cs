/*
 * Demo that asks AppNewsService for the three latest news items and, once isRefreshed turns true,
 * logs each item and clears news so the items are logged only once.
 */
using UnityEngine;
using LanriTo;
public class testAppNews : MonoBehaviour {
  private AppNewsService news;
  private void Start() {
    string app = "YOUR_APP_ID";
    string pubKey = "YOUR_PUBLIC_KEY";
    news = gameObject.AddComponent<AppNewsService> ();
    news.setApp (app, pubKey);
    news.getNews (0, 3); // get all news from 0(latest) and count 3
  }
  private void Update() {
    if (news != null && news.isRefreshed) {
      Debug.Log ("news done");
      var lst = news.getNewsList;
      foreach (AppNewsService.AppNews nws in lst) {
        Debug.Log (nws.created + " " + nws.id + " " + nws.name + " " + nws.text);
      }
      news = null;
    }
  }
}
