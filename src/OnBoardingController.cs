/*
 * Chooses the onboarding variant from two remote tests when the scene starts. ONBOARDING-PATTERN
 * returns an index: its entry in begins is activated and every other entry is deactivated, with 1
 * used if the request fails. ONBOARDING-TUTO is read the same way, with 0 as its fallback.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.AnalyticsModule;
using PeldeLix.Tools.Extensions;
using UnityEngine;

public class OnBoardingController : MonoBehaviour
{
    [SerializeField]
    private GameObject[]
        begins;

    [SerializeField]
    private SlowMoController[]
        slowMoControllers;

    void Start()
    {
        this.OnBoardingPattern();
        this.OnBoardingTuto();
    }

    void OnBoardingPattern()
    {
        ABTesting.GetGroupWithParameters( "ONBOARDING-PATTERN" , 2 )
            .ThenInMainThread( ( config ) =>
            {
                int pattern = ( int ) config["pattern"];
                this.SelectOnBoardingPattern( pattern );
            } )
            .CatchInMainThread( ( err ) =>
            {
                this.SelectOnBoardingPattern( 1 );
                this.OnBoardingTuto();
            } );
    }

    void OnBoardingTuto()
    {
        ABTesting.GetGroupWithParameters( "ONBOARDING-TUTO" , 2 )
            .ThenInMainThread( ( config ) =>
            {
                int tuto = ( int ) config["tuto"];
                this.SelectOnBoardingTuto( tuto );
            } )
            .CatchInMainThread( ( err ) => { this.SelectOnBoardingTuto( 0 ); } );
    }

    void SelectOnBoardingPattern( int idx )
    {
        for ( int i = 0 ; i < begins.Length ; i++ )
        {
            // For example, idx 1 with three entries activates only begins[1]; an index outside the
            // array leaves all entries inactive.
            begins[i].SetActive( i == idx );
        }
    }

    void SelectOnBoardingTuto( int idx )
    {
    }
}
