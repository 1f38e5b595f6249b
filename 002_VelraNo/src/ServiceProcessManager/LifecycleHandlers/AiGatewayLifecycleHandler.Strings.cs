namespace VelraNo.ServiceProcessManager.LifecycleHandlers
{
    // String table of AiGatewayLifecycleHandler (its data is not in the tree): each encoded key of the
    // handler's call sites maps to the literal it stands for. Folders: <root>/ai-gateway/data (logs and
    // data), <root>/etc/ai-gateway (config), <root>/ai-gateway/credentials.
    public partial class AiGatewayLifecycleHandler
    {
        private static string AiGatewayLifecycleString(string key) => key switch
        {
            // ServiceNameMatcher (service key Constants.AIGATEWAY)
            "bNqbtNCbqs2a49C_0Z6dodS40oq91qvPusqG4Kuk6YuF44uEmZ_AmMaVzKC76LKT3Z6_" => "ai-gateway",

            // folders
            "zbyqmrH95bya5LCN4pKt4Yqz5K2b5baI5Y6K6q603aXro4Pqu4jsvJzVqr_jiZ_dj5_rp4_jvbLbj7vau4CCvbnYg4Cq36WH" => "ai-gateway",
            "aaev7K-R676J" => "data",
            "5Ky9g7S45o6BhY6V2Jaft7i-36Si5qKdyIG_4rma6rKx6IO-2LuZ1J621Yqhh4yB6JWs" => "etc",
            "rpKM6JK-46KFo4Cr27a14Z6Y5KGp" => "ai-gateway",
            "2oWVjufNizatyjjD55+lsQh07XOe9I531032d3bNqA-7yTJws3Ygy0vU0LSQ4Ddk3K_icvkra3r=" => "ai-gateway/credentials",

            // log messages, categories and member names
            "k8vc1sSPZ-2DuaWYwKWkuY2-0JebmoCWz5yizKK536i44oetnrSJvZWJt5u50L2k35CC" => "[AiGatewayHandler] Pre-start setup for AI Gateway: ",
            ")-K1tKW0oaODgpWVib6xj6u8" => "ServiceProcessManager",
            "rPiqoajsj5PtpbmC46+s4puD4JGu6421ibyDteuAuJKM2qjUsdiF0p7np4zki73Nmomf7qKO3rnS4LOz654px5y9x6O9ra-8k6Ojucmhj6OZ0LakrLac7ZC+6KmI4rS59YOo65qo64mA2JCV15OY55W5oJ3Zj77lgITZtLPoiqbVu6TOj7jZpITcu4PYiIiqtoKC" => "AiGatewayHandler.PreStartSetupAsync",
            "2orP5aKl6rur7qOG5oW02aSh35Gr65y_t4_r5Zil4aek7Lmb2LKkzpmR5pe83LKS1p6y5oCG3Y2x7T4=" => "[AiGatewayHandler] Ensured logs directory: ",
            "fr0ui2KQoj6njIy3sPbCwbLb" => "ServiceProcessManager",
            "rv_6pfX35wtl42pl6fHg7wpc4p7r6Rsr2MnB1cs_3eVz1Vo_1klz6f5n2MdM0vfD8h==" => "AiGatewayHandler",
            "grD2kpuFioGQs446i-2Bpo27hJ6RmdS-kJissqf-g5uA44Cj5rif7oCx6IKj15CU5aGl2KOH5pGB6oaP95ie9qaZ7ay90KC3" => "[AiGatewayHandler] Ensured config directory: ",
            "grD2kpuFioGQsbG6iq6PhL_pmKjfkKjih4Ll6qmb9Y2E4rS59YOu7KuF4Iu43qGE64mA2JCV3IqEusan7IuM7Km65Y2bsI_hi6yU" => "[AiGatewayHandler] Ensured data directory: ",
            "grD2kptNgjIEqxNi9nLL6aDp83e02ynG8hJj1Gx3p4H92XqU63Na0eaS8OnJ7Kav43S49Xyc3yE70kM73EAJ0UHN4u9S0rAd6Et71NNT6D882tLA5X0z4HBc4enr2stbd2Kg" => "[AiGatewayHandler] Ensured credentials directory: ",
            "7o653b6i47eU7rq_67Gj26WO8Ki/st-rv6eLqKel67Ws7b-j47aP7Jqi3KKK54yu6LC35YqR3qvs24O73Iyg3a2I26C-3bCQ" => "[AiGatewayHandler] Exception during AI Gateway pre-start setup for ",

            _ => key
        };
    }
}
