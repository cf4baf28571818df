// Stand-in for the SmartIAP purchase plug-in: there is no store here, so every purchase is answered unpaid.
// Only a test's own call to SetPaid(true) makes it take payments; then a purchase is kept and reported
// through OnPurchased, and a restore reports again each SKU that was bought.
using System;
using System.Collections.Generic;

public class SmartIAP {
    static SmartIAP instance;
    bool paid;
    List<string> bought = new List<string>();

    public event Action<string> OnPurchased;

    public static SmartIAP Instance() {
        if(instance == null) {
            instance = new SmartIAP();
        }
        return instance;
    }

    public void SetPaid(bool isPaid) {
        paid = isPaid;
    }

    public void Purchase(string sku) {
        if(!paid) {
            Console.WriteLine("[store] " + sku + ": not paid");
            return;
        }
        Console.WriteLine("[store] " + sku + ": bought");
        if(!bought.Contains(sku)) {
            bought.Add(sku);
        }
        OnPurchased(sku);
    }

    public void RestoreCompletedTransactions() {
        Console.WriteLine("[store] restoring " + bought.Count + " purchase(s)");
        foreach(string sku in bought) {
            OnPurchased(sku);
        }
    }
}
