using System;
using LitJson;
using BestHTTP;
using UnityEngine;
#if REQUIRES_IAP
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
#endif

public class Purchase {
	public string id;
	public string status;
	public string user;
	public string type;
	public string info;
	public string provider;
	public string method;
	public string receiptid;
	public string providerMessage;

	private int initializing;
	private int statusUpdatePending;

	public Purchase(){
	}

	internal void Initialize(string info, string method) {
		this.status = "Inited";
		this.providerMessage = String.Empty;
		this.user = Main.AppUser._id;
		this.info = info;
		this.method = method;
		initializing = 1;
        
		if (info == "Weekly Subscription") {
			this.type = "Subscription";
		} else {
			this.type = "Match";
		}
        if (method == "Store" && (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer))
		{
			this.provider = "Itunes";
		}
        else if (method == "Store")
			this.provider = "GooglePlay";
		else
			this.provider = "TPay";

		BedbugRest.API.PostOne(Main.Settings.apis ["data"] + "/purchase", this, delegate(HTTPRequest req, HTTPResponse res) {
			if(res.IsSuccess){
                id = JsonMapper.ToObject(res.DataAsText)["data"]["_id"].ToString();
            }
			this.initializing = 0;
			if (this.statusUpdatePending == 1) {
				this.statusUpdatePending = 0;
				this.SetStatus (this.status, this.receiptid, this.providerMessage);
			}
		});
	}

	internal void SetStatus(string status, string receiptid = "", string providerMessage = "") {
		this.status = status;
		this.receiptid = String.IsNullOrEmpty (receiptid) ? null : receiptid;
		this.providerMessage = String.IsNullOrEmpty (providerMessage) ? null : providerMessage;

		if (this.initializing == 0) {
			BedbugRest.API.PutOne (Main.Settings.apis ["data"] + "/purchase/" + this.id, this, delegate(HTTPRequest req, HTTPResponse res) {
                BedbugRest.API.Log(res.DataAsText);
			});
		} else {
			this.statusUpdatePending = 1;
		}
	}
}
