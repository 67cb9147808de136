using System.Collections.Generic;

/// <summary>
/// The player's pets: the ones owned (saved as "Pets", the ids joined by ',', and kept on the
/// server through CloudSyncManager), the ones taken into the current challenge, and which pet
/// scores each block colour.
/// </summary>
public class PetManager
{
    /// <summary>
    /// The last one made; CloudSyncManager drops it (null) and makes a new one when the server's
    /// data replaces the local one.
    /// </summary>
    public static PetManager Singleton;

    public class PetData
    {
        public PetEnum id;
        /// <summary>
        /// The item the pet gives while it is in a stage.
        /// </summary>
        public PurchasedItem item;
    }

    /// <summary>
    /// A pet taken into the current stage, with the power it has collected there.
    /// </summary>
    public class Pet
    {
        public PetData petData;
        public int collectPower;
    }

    /// <summary>
    /// The pets taken into the current challenge, uploaded as "PetInChallenge".
    /// </summary>
    public List<PetEnum> PetsUsedInChallenge = new List<PetEnum>();

    private readonly List<PetEnum> m_pets = new List<PetEnum>();
    private readonly List<Pet> m_petsInGame = new List<Pet>();
    private readonly Dictionary<TBlockColor, PetEnum> m_scoreColorPets = new Dictionary<TBlockColor, PetEnum>();

    public PetManager()
    {
        Singleton = this;
        m_pets.AddRange(ParsePets(DB.GetString("Pets")));
    }

    /// <summary>
    /// At the end of loading: the owned pets go into the player's record that the cloud sync
    /// uploads.
    /// </summary>
    public void InitStage2()
    {
        LocalUser.Current.Pets = PetsToString(m_pets);
    }

    /// <summary>
    /// The pet that scores the blocks of color.
    /// </summary>
    public void AddPetScoreColorMapping(TBlockColor color, PetEnum pet)
    {
        m_scoreColorPets[color] = pet;
    }

    /// <summary>
    /// The server's pets become the owned ones.
    /// </summary>
    public void LoadServerPets(string serverPets)
    {
        m_pets.Clear();
        m_pets.AddRange(ParsePets(serverPets));
        Save();
    }

    /// <summary>
    /// What to keep on the server: every pet owned here or there, so no pet is lost either way.
    /// </summary>
    public string GetBetterPetStr(string serverPets)
    {
        List<PetEnum> pets = ParsePets(serverPets);
        for (int i = 0; i < m_pets.Count; i++)
        {
            if (!pets.Contains(m_pets[i]))
            {
                pets.Add(m_pets[i]);
            }
        }
        pets.Sort();
        return PetsToString(pets);
    }

    /// <summary>
    /// The pet in the stage that gives item; null when none does.
    /// </summary>
    public Pet GetPetByItem(PurchasedItem item)
    {
        for (int i = 0; i < m_petsInGame.Count; i++)
        {
            if (m_petsInGame[i].petData.item == item)
            {
                return m_petsInGame[i];
            }
        }
        return null;
    }

    /// <summary>
    /// After a challenge: the pets leave the game, with the items they gave.
    /// </summary>
    public void UnLoadPetsForGame()
    {
        m_petsInGame.Clear();
        PetsUsedInChallenge.Clear();
        if (GameUserItemManager.Instance != null)
        {
            GameUserItemManager.Instance.ClearTemporaryPetItem();
        }
    }

    /// <summary>
    /// Seconds the owned pets take off the heart interval: none of the pets here has that power.
    /// </summary>
    public int GetReduceHeartInterval()
    {
        return 0;
    }

    private void Save()
    {
        DB.SetString("Pets", PetsToString(m_pets));
        LocalUser.Current.Pets = PetsToString(m_pets);
    }

    private static List<PetEnum> ParsePets(string text)
    {
        List<PetEnum> pets = new List<PetEnum>();
        int[] ids = CapsConfig.ParseStringToIntArray(text);
        for (int i = 0; i < ids.Length; i++)
        {
            PetEnum pet = (PetEnum)ids[i];
            if (pet != PetEnum.None && !pets.Contains(pet))
            {
                pets.Add(pet);
            }
        }
        return pets;
    }

    private static string PetsToString(List<PetEnum> pets)
    {
        string[] ids = new string[pets.Count];
        for (int i = 0; i < pets.Count; i++)
        {
            ids[i] = ((int)pets[i]).ToString();
        }
        return string.Join(",", ids);
    }
}
