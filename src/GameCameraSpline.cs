/*
 * Trackside camera that holds still until the car is more than 100 units ahead along the spline.
 * It then jumps 99 units ahead of the car, 2 units above the spline, facing the car; on its first
 * frame it only jumps.
 */
using UnityEngine;

public class GameCameraSpline : GameCamera {
	
	private SplineCar car;
	
	protected override void Move() {
		bool no_car = false;
		if(!car) {
			car = GameMode.Instance.car.GetComponent<SplineCar>();
			no_car = true;
		}
		
		float tf = car.GetTF();

		float tf_nearest = SplineCreator.Instance.spline.GetNearestPointTF(transform.position);
		
		float dist = tf_nearest - tf;
		// Positions run from 0 to 1 around the loop; a gap over 0.9 means one side wrapped, so
		// that side gets a full lap added.
		if(dist < -0.9f) tf_nearest++;
		if(dist > 0.9f)tf++;
		dist = tf_nearest - tf;
		
		if (no_car || dist * SplineCreator.Instance.spline.Length < -100) {
			tf += 99 / SplineCreator.Instance.spline.Length;
			if (tf > 1) {
				tf--;
			}
			transform.position = SplineCreator.Instance.spline.InterpolateFast(tf) + Vector3.up * 2;
            if (!no_car) {
                transform.rotation = Quaternion.LookRotation(target.transform.position - transform.position);
            }
		}		
	}
}
