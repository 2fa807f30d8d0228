/*
 * Lets a reward be claimed once by tap: it plays the button sound, marks RewardClaimer as Claimed,
 * maps numCoins to a particle count through the coinTier thresholds, and restarts the child
 * RewardEmitter with that count as both emission rate and particle cap. Start must run first,
 * since it caches the RewardClaimer and emitter that OnTap uses.
 */
using UnityEngine;

public class ClaimReward : MonoBehaviour
{

    NumbersGameMain nG;
    RewardClaimer rC;

    public bool claimed;

    public int numCoins;

    ParticleSystem p;
    // Use this for initialization
    void Start()
    {
        rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));
        nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
        p = transform.FindChild("RewardEmitter").GetComponent<ParticleSystem>();

    }

    public void OnTap()
    {
        if (claimed)
            return;

        claimed = true;

        ((SoundManager)FindObjectOfType(typeof(SoundManager))).PlayEffect(SoundManager.ButtonPress);

        rC.status = RewardClaimer.Claimed;

        int numP;
        // Thresholds are checked from coinTier[8] down, so the highest one reached wins; numCoins
        // between coinTier[5] and coinTier[6] gives 200, and anything below coinTier[1] gives 50.
        if (numCoins >= rC.coinTier[8])
        {
            numP = 300;
        }
        else if (numCoins >= rC.coinTier[7])
        {
            numP = 250;
        }
        else if (numCoins >= rC.coinTier[6])
        {
            numP = 225;
        }
        else if (numCoins >= rC.coinTier[5])
        {
            numP = 200;
        }
        else if (numCoins >= rC.coinTier[4])
        {
            numP = 160;
        }
        else if (numCoins >= rC.coinTier[3])
        {
            numP = 125;
        }
        else if (numCoins >= rC.coinTier[2])
        {
            numP = 100;
        }
        else if (numCoins >= rC.coinTier[1])
        {
            numP = 85;
        }
        else
        {
            numP = 50;
        }

        var rate = new ParticleSystem.MinMaxCurve();

        var em = p.emission;
        rate.mode = ParticleSystemCurveMode.Constant;
        rate.constantMax = rate.constantMin = numP;

        em.rate = rate;

        p.Clear();
        p.maxParticles = numP;
        p.Play();


    }
}
