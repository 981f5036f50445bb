/*
 * Fires an airstrike shot from a point 10 units above the spawn point. That point is stepped back
 * along the weapon's forward until it lies outside an ellipse on the ground plane, centred on the
 * world origin, with half-axes of 30 on x and 22 on z.
 */
using UnityEngine;

public class WC_Airstrike : Weapon
{
	private float x = 30;
	private float z = 22;
	private float offset = 5;

	private Vector3 startPos;
	private Vector3 offsetZ;
	private Vector3 offsetY;

	private Vector3 direction; //also forward

	private Vector3 CalcStartPos()
    {
		Vector3 pos = spawnPoint.position + (offsetY + offsetZ * -1);
		int i = 0;

		// Height is ignored. For example, a spawn at the origin facing +z starts at z = -1 and
		// steps back one unit at a time to z = -23, since -22 still gives exactly 1.
		float ellipseCheck = Mathf.Abs((pos.x * pos.x) / (x * x)) + Mathf.Abs((pos.z * pos.z) / (z * z));
		while(ellipseCheck <= 1f)
        {
			pos -= offsetZ;
			ellipseCheck = Mathf.Abs((pos.x * pos.x) / (x * x)) + Mathf.Abs((pos.z * pos.z) / (z * z));

			i++;
        }
		
		return pos;
	}

    public override void Shoot(Players owner, bool networkDummy = false)
    {
		offsetY = new Vector3(0,10,0);
		offsetZ = transform.forward;

		direction = transform.forward;

		startPos = CalcStartPos();

		newdir = spawnPoint.transform.forward;
		rot = Quaternion.LookRotation(newdir);

		SC_Airstrike shot = GetPoolObject<SC_Airstrike>(networkDummy);
		shot.transform.position = startPos;
		shot.transform.rotation = rot;
		velocity = shot.InitialVelocity;
		shot.SetVelocity(velocity);
		shot.Owner = owner;
		shot.gameObject.SetActive(true);

		base.Shoot(owner, networkDummy);
    } 
}
