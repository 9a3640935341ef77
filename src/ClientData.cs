using Mirror;
using UnityEngine;


public class ClientData : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnScaleChange))]
    Vector3 scale = new Vector3(1f, 1f, 1f);
    [SyncVar(hook = nameof(OnModelChange))]
    public CharacterData._CharacterDataLight CharacterDataLight; //the current character data so that we can keep loading the models

    //toggable
    public GameObject CustomModel; //a reference to the custom model selected
    private void Awake()
    {

    }
    void Start()
    {
        if (isLocalPlayer)
        {
            //set deafult
            if (REFERENCE.Characters.MyCharacters.Length > 0)
            {
                ChangeModel(new CharacterData._CharacterDataLight(REFERENCE.Characters.MyCharacters[0]));
            }
            HelperFunction.LockCurser(true);
        }

    }

    void Update()
    {
        if(this.CustomModel != null)
        {
            this.CustomModel.transform.position = this.gameObject.transform.position;
            this.CustomModel.transform.rotation = this.gameObject.transform.rotation;
        }

        if (isLocalPlayer)
        {
            if (Input.GetKeyDown(KeyCode.K))
            {
                ChangeScale();
            }


            CharacterDisplay cd = REFERENCE.UI.CharacterDisplay;
            if (Input.GetKeyDown(KeyCode.B))
            {
                if (cd.open) { REFERENCE.UI.CharacterDisplay.Display(false); HelperFunction.LockCurser(true); }
                else
                {
                    HelperFunction.LockCurser(false);

                    //what to do on submit button click
                    cd.Display(true, (GameObject obj) =>
                    {
                        ChangeModel(new CharacterData._CharacterDataLight(obj.GetComponent<ImageCharacterData>().characterData));

                        cd.Display(false);
                        HelperFunction.LockCurser(true);

                    });
                }
            }

        }
    }

    ///===SCALES
    [Command]
    void ChangeScale()
    {
        //Change the networkData

        Vector3 regularScale = new Vector3(1f, 1f, 1f);
        if (this.scale.Equals(regularScale))
        {
            this.scale = new Vector3(1.5f, 1f, 1f);
        }
        else
        {
            this.scale = regularScale;
        }

    }
    void OnScaleChange(Vector3 oldScale, Vector3 newScale)
    {
        if (this.CustomModel != null) { this.CustomModel.transform.localScale = newScale; }


    }
    //===

    //====MODEL
    [Command]
    void ChangeModel(CharacterData._CharacterDataLight newCharacter)
    { this.CharacterDataLight = newCharacter; }

    void OnModelChange(CharacterData._CharacterDataLight oldCharacter, CharacterData._CharacterDataLight newCharacter)
    {
        newCharacter.thisPolypeer = gameObject;
        GameObject cachedModel = REFERENCE.Characters.CachedModels.GetModel(newCharacter.ZipHash);
        

        //if not null, we already have it cached
        if (cachedModel != null)
        {
            //now that we have the model, replace it
            ReplaceModel(GameObject.Instantiate(cachedModel));

        }
        else
        {
            //download it
            Networking.DownloadModel(newCharacter.ZipHash, (GameObject obj) =>
            {
                obj.name = newCharacter.ZipHash; //name it
                REFERENCE.Characters.CachedModels.AddModel(newCharacter.ZipHash, obj);

                //show it, unless another model was picked meanwhile
                if (CharacterDataLight.ZipHash == newCharacter.ZipHash)
                {
                    ReplaceModel(GameObject.Instantiate(obj));
                }
            }, true);
        }
    }

    void ReplaceModel(GameObject obj)
    {
        //DESTROY ALL POSSIBLE MODELS
        //all models
        Destroy(this.CustomModel);
        foreach (Transform child in this.gameObject.transform)
        {
            if (!child.gameObject.tag.Equals("HelperObject"))
            { Destroy(child.gameObject); }

        }

        //show it
        obj.transform.parent = this.gameObject.transform; //add it to the parent class
        obj.name = "Model";
        Destroy(obj.GetComponent<Animation>()); //make sure there is no legacy
        obj.SetActive(true); //if cached, its not active

        obj.transform.position = this.gameObject.transform.position;
        obj.transform.rotation = this.gameObject.transform.rotation;

        Animator animator = obj.AddComponent<Animator>();
        animator.applyRootMotion = REFERENCE.Animator.ApplyRootMotion;
        animator.runtimeAnimatorController = REFERENCE.Animator.RuntimeAnimatorController;
        animator.avatar = REFERENCE.Animator.Avatar;



        //now that we have created the gameObjct,
        //make it an object/sync custom animation
        //allow to sync then
        SyncCustomPlayerAnimation syncCustomPlayerAnimation = obj.AddComponent<SyncCustomPlayerAnimation>();
        syncCustomPlayerAnimation.animator = animator;
        syncCustomPlayerAnimation.SyncVarAnimationReference = this.gameObject.GetComponent<SyncVarPlayerAnimationState>();

        this.CustomModel = obj; //set this models reference
    }

}
