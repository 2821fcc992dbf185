// Called when the cross-promotion list has arrived.
public delegate void VoidCallback_Promo();
